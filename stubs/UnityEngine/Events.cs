// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction): listeners
// added from code; the persistent (Inspector) calls of the engine are always empty here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        public void RemoveAllListeners() { Listeners().Clear(); }

        // No calls are set in an Inspector here.
        public int GetPersistentEventCount() { return 0; }

        public Object GetPersistentTarget(int index) { throw new ArgumentOutOfRangeException(nameof(index)); }

        public string GetPersistentMethodName(int index) { throw new ArgumentOutOfRangeException(nameof(index)); }

        internal abstract System.Collections.IList Listeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();

        internal override System.Collections.IList Listeners() { return listeners ?? (listeners = new List<UnityAction>()); }

        public void AddListener(UnityAction call) { Listeners().Add(call); }
        /// <summary>
        /// Only the first matching listener is removed here; the engine's RemoveListener removes
        /// every runtime listener with the same target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) { Listeners().Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction a in new List<UnityAction>(listeners ?? new List<UnityAction>())) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        internal override System.Collections.IList Listeners() { return listeners ?? (listeners = new List<UnityAction<T0>>()); }

        public void AddListener(UnityAction<T0> call) { Listeners().Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Listeners().Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in new List<UnityAction<T0>>(listeners ?? new List<UnityAction<T0>>())) a(arg0);
        }
    }
}
