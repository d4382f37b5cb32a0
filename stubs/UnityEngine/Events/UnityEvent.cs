// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T...>, UnityAction delegates).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        public abstract void RemoveAllListeners();

        internal static void Call<TD>(List<TD> listeners, Action<TD> call) where TD : Delegate
        {
            // snapshot so listeners may add/remove during the call, as Unity allows
            foreach (var l in listeners.ToArray()) call(l);
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Only listeners added through AddListener are held and invoked. Unity's UnityEvent also
        /// invokes persistent listeners set up in the Inspector, and this stub has none of those.
        /// </summary>
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { Call(listeners, l => l()); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { Call(listeners, l => l(arg0)); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0, T1 arg1) { Call(listeners, l => l(arg0, arg1)); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Call(listeners, l => l(arg0, arg1, arg2)); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2, T3>> listeners = new List<UnityAction<T0, T1, T2, T3>>();
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { Call(listeners, l => l(arg0, arg1, arg2, arg3)); }
    }
}
