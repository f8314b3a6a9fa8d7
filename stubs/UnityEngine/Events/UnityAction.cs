// Stand-in for Unity's UnityAction and UnityEvent (UnityEngine.Events).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        UnityAction listeners;

        public void AddListener(UnityAction call) { listeners += call; }
        public void RemoveListener(UnityAction call) { listeners -= call; }
        /// <summary>
        /// Only listeners added in code run here; Unity also invokes persistent ones.
        /// </summary>
        public void Invoke() { listeners?.Invoke(); }
    }
}
