/*
 * Wraps a string-keyed dictionary of event parameters that AnalyticsAPI passes to Unity's
 * CustomEvent through InternalData; the typed Add and Set overloads limit values to int, float,
 * bool and string.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace Analytics
{
    /// <summary>
    /// Contains event data such as parameters and values.
    /// </summary>
    public sealed class AnalyticsEventData
    {
        /// <summary>
        /// Values are stored boxed as object, and InternalData hands out this same dictionary
        /// rather than a copy.
        /// </summary>
        Dictionary<string, object> data = new Dictionary<string, object>();

        public int Count { get { return data.Count; } }

		internal Dictionary<string, object> InternalData { get { return data; } }

        public void Clear()
        {
            data.Clear();
        }
        /// <summary>
        /// Add throws on a duplicate key, as Dictionary.Add does; use Set to overwrite an existing
        /// key.
        /// </summary>
        public void Add(string key, int value)
        {
            data.Add(key, value);
        }
        public void Add(string key, float value)
        {
            data.Add(key, value);
        }
        public void Add(string key, bool value)
        {
            data.Add(key, value);
        }
        public void Add(string key, string value)
        {
            data.Add(key, value);
        }

        /// <summary>
        /// Set inserts the key or replaces its value, so repeated keys never throw here.
        /// </summary>
        public void Set(string key, int value)
        {
            data[key] = value;
        }
        public void Set(string key, float value)
        {
            data[key] = value;
        }
        public void Set(string key, bool value)
        {
            data[key] = value;
        }
        public void Set(string key, string value)
        {
            data[key] = value;
        }

        public void Remove(string key)
        {
            data.Remove(key);
        }
    }
}
