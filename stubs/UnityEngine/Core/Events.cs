// Stand-in for the engine's events: UnityAction delegates and UnityEvent lists of runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

public abstract partial class UnityEventBase
{
    internal List<Delegate> listeners = new();
    internal UnityEventBase CloneEmpty() { var c = (UnityEventBase)MemberwiseClone(); c.listeners = new(); return c; }
    protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
    protected void Remove(Delegate d) => listeners.Remove(d);
    protected List<Delegate> Snapshot() => new(listeners);
    public void RemoveAllListeners() => listeners.Clear();
}

public partial class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => Add(call);
    public void RemoveListener(UnityAction call) => Remove(call);
    /// <summary>
    /// Invoke calls only the runtime listeners, in the order they were added, over a copy of the
    /// list; Unity would also call the persistent listeners set up in the Inspector.
    /// </summary>
    public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
}

public partial class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => Add(call);
    public void RemoveListener(UnityAction<T0> call) => Remove(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
}

public partial class UnityEvent<T0, T1> : UnityEventBase
{
    public void AddListener(UnityAction<T0, T1> call) => Add(call);
    public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
    public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in Snapshot()) d(arg0, arg1); }
}

public partial class UnityEvent<T0, T1, T2> : UnityEventBase
{
    public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
    public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
    public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> d in Snapshot()) d(arg0, arg1, arg2); }
}
