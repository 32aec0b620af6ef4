// Stand-in for the MyBox library (the library cannot be had here): its inspector attributes (they only describe how the
// editor shows a field, and hold what they are given) and the collection extensions the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MyBox
{
    /// <summary>The field is shown in the inspector only when another field has (or, inverted, has not) one of the values.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ConditionalFieldAttribute : PropertyAttribute
    {
        public readonly string FieldToCheck;
        public readonly bool Inverse;
        public readonly object[] CompareValues;

        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
            FieldToCheck = fieldToCheck;
            Inverse = inverse;
            CompareValues = compareValues;
        }
    }

    /// <summary>The field is shown but cannot be edited in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
        public ReadOnlyAttribute() { }
    }

    /// <summary>A line drawn above the field in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SeparatorAttribute : PropertyAttribute
    {
        public SeparatorAttribute() { }
    }

    public static class MyCollections
    {
        /// <summary>The index of the first element that matches, or -1.</summary>
        public static int FirstIndex<T>(this IList<T> source, Predicate<T> predicate)
        {
            for (int i = 0; i < source.Count; i++)
                if (predicate(source[i])) return i;
            return -1;
        }

        /// <summary>An element chosen with the engine's random generator; the default value for an empty collection.</summary>
        public static T GetRandom<T>(this IList<T> collection)
        {
            if (collection == null || collection.Count == 0) return default;
            return collection[UnityEngine.Random.Range(0, collection.Count)];
        }
    }
}
