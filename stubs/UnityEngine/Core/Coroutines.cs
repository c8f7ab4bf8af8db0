// Stand-in for the engine's coroutine handles and yield instructions, and the AsyncOperation a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public partial class YieldInstruction { }

public sealed partial class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator root;
    internal readonly Stack<IEnumerator> stack = new();
    internal object wait;
    internal int frame, stamp;
    internal double until;
    internal bool done;
}

public sealed partial class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed partial class WaitForEndOfFrame : YieldInstruction { }

public partial class WaitForSecondsRealtime : YieldInstruction
{
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; }
}

public abstract partial class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
}

public sealed partial class WaitUntil : CustomYieldInstruction
{
    readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => !predicate();
}

public sealed partial class WaitWhile : CustomYieldInstruction
{
    readonly Func<bool> predicate;
    public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => predicate();
}

public partial class AsyncOperation : YieldInstruction
{
    internal bool done;
    public virtual bool isDone => done;
    /// <summary>
    /// Progress here is only 0 or 1; Unity reports intermediate values while the operation runs.
    /// </summary>
    public virtual float progress => done ? 1f : 0f;
    /// <summary>
    /// A handler added after Finish has run is never called here; Unity calls it at once if the
    /// operation has already completed.
    /// </summary>
    public event Action<AsyncOperation> completed;

    internal void Finish()
    {
        if (done) return;
        done = true;
        completed?.Invoke(this);
    }
}
