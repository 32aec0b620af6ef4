// Stand-in for UnityEngine's AnimationCurve and Keyframe (the engine cannot be had here): the curve evaluates its keys
// with cubic Hermite interpolation between neighbours (from their tangents) and clamps before the first and after the
// last key. Serialized as the engine writes it (m_Curve with time, value, inSlope, outSlope).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField, SerializedName("time")] float m_Time;
        [SerializeField, SerializedName("value")] float m_Value;
        [SerializeField, SerializedName("inSlope")] float m_InTangent;
        [SerializeField, SerializedName("outSlope")] float m_OutTangent;

        /// <summary>A key with flat tangents.</summary>
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time => m_Time;
        public float value => m_Value;
        public float inTangent => m_InTangent;
        public float outTangent => m_OutTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { m_Curve = SortedByTime(keys); }

        static Keyframe[] SortedByTime(Keyframe[] keys)
        {
            var list = new List<Keyframe>(keys ?? new Keyframe[0]);
            list.Sort((a, b) => a.time.CompareTo(b.time));
            return list.ToArray();
        }

        /// <summary>The keys in time order (keys read from data may come in any order).</summary>
        Keyframe[] Sorted()
        {
            for (int i = 1; i < m_Curve.Length; i++)
            {
                if (m_Curve[i].time < m_Curve[i - 1].time)
                {
                    m_Curve = SortedByTime(m_Curve);
                    break;
                }
            }
            return m_Curve;
        }

        /// <summary>The curve's value at the time; 0 for a curve without keys.</summary>
        public float Evaluate(float time)
        {
            Keyframe[] k = Sorted();
            if (k.Length == 0) return 0f;
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;

            int i = 0;
            while (i < k.Length - 2 && time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            // An infinite tangent makes the curve step: it holds the left key's value.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;

            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }

    /// <summary>The name a stand-in field is written under by the serializer (JsonUtility), where the engine's
    /// serialized name differs from the C# name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class SerializedNameAttribute : Attribute
    {
        public readonly string name;
        public SerializedNameAttribute(string name) { this.name = name; }
    }
}
