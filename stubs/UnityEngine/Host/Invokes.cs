// Part of the Unity engine stand-in: MonoBehaviour.Invoke and InvokeRepeating timers.
using System.Collections.Generic;

namespace UnityEngine.Host
{
    static class Invokes
    {
        class Entry
        {
            public MonoBehaviour target;
            public string method;
            public float time, rate;
        }

        static readonly List<Entry> entries = new List<Entry>();

        internal static void Clear() { entries.Clear(); }

        internal static void Add(MonoBehaviour target, string method, float delay, float rate)
        {
            entries.Add(new Entry { target = target, method = method, time = Time.time + delay, rate = rate });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            entries.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return entries.Exists(e => e.target == (object)target && e.method == method);
        }

        internal static void Run()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (!entries.Contains(e) || e.time > Time.time)
                    continue;
                if (!e.target)
                {
                    entries.Remove(e);
                    continue;
                }
                // A rate of zero or less fires only once here; Unity rejects such a repeat rate.
                if (e.rate > 0f)
                    e.time += e.rate;
                else
                    entries.Remove(e);
                if (e.target.gameObject.activeInHierarchy)
                    Messages.Invoke(e.target, e.method, null);
            }
        }
    }
}
