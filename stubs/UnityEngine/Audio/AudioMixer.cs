// Stand-in for UnityEngine.Audio's AudioMixer and AudioMixerGroup (the engine cannot be had here): a mixer keeps the
// values of its exposed parameters and its groups; nothing is mixed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] internal List<string> exposedNames = new List<string>();
        [SerializeField] internal List<float> exposedValues = new List<float>();
        [SerializeField] internal List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        internal AudioMixer() { }

        /// <summary>Sets an exposed parameter; false when the mixer exposes no parameter of that name.</summary>
        public bool SetFloat(string name, float value)
        {
            int i = exposedNames.IndexOf(name);
            if (i < 0) return false;
            exposedValues[i] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            int i = exposedNames.IndexOf(name);
            value = i < 0 ? 0f : exposedValues[i];
            return i >= 0;
        }

        /// <summary>The groups whose path (e.g. "Master/SFX") contains the sub path.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.Where(g => string.IsNullOrEmpty(subPath) || g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] internal string path = "";

        internal AudioMixerGroup() { }

        internal AudioMixerGroup(string path)
        {
            this.path = path;
            name = path.Contains('/') ? path.Substring(path.LastIndexOf('/') + 1) : path;
        }
    }
}

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Makes a mixer asset exposing the named parameters (each starting at 0 dB) with the given groups,
        /// named by path ("Master", "Master/SFX", ...). The engine would load it from the project's assets.</summary>
        public static Audio.AudioMixer NewAudioMixer(string name, string[] exposedParameters, params string[] groupPaths)
        {
            var mixer = new Audio.AudioMixer { name = name };
            foreach (string p in exposedParameters ?? new string[0])
            {
                mixer.exposedNames.Add(p);
                mixer.exposedValues.Add(0f);
            }
            foreach (string g in groupPaths ?? new string[0]) mixer.groups.Add(new Audio.AudioMixerGroup(g));
            return mixer;
        }
    }
}
