// Stand-in for the engine's player loop: the host steps frames (Start, Update, coroutines, LateUpdate, OnGUI, end of frame, destroys) and feeds input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static partial class EngineLoop
{
    /// <summary>
    /// Each Tick advances every clock by this fixed step (the scaled clock also multiplies it by
    /// timeScale), whereas Unity measures the real length of each frame.
    /// </summary>
    public static float FrameDeltaTime = 1f / 60f;
    public static bool QuitRequested { get; internal set; }

    internal sealed class Messages
    {
        /// <summary>
        /// Only these messages are looked up and sent; there is no FixedUpdate or physics step,
        /// which Unity runs at a fixed rate alongside the frame loop.
        /// </summary>
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnTransformChildrenChanged;
    }

    static readonly Dictionary<Type, Messages> messageCache = new();
    static readonly List<Component> updaters = new(), lateUpdaters = new(), guiUsers = new(), pendingStart = new();
    internal static readonly List<(Object obj, float at)> destroyQueue = new();
    internal static readonly List<Coroutine> coroutines = new();
    static bool inTick, dirty;
    static int stamp;
    internal static readonly HashSet<KeyCode> keysDown = new(), keysNext = new(), keysUp = new(), keysLast = new();
    internal static readonly List<string> clicks = new(), clicksNext = new();
    internal static string typed, typedNext;

    static MethodInfo Find(Type t, string name)
    {
        for (; t != null && t != typeof(Component); t = t.BaseType)
        {
            var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (m != null) return m;
        }
        return null;
    }

    internal static void Track(Component c)
    {
        var t = c.GetType();
        if (!messageCache.TryGetValue(t, out var m))
        {
            m = new Messages();
            foreach (var f in typeof(Messages).GetFields()) f.SetValue(m, Find(t, f.Name));
            messageCache[t] = m;
        }
        c.msgs = m;
        if (m.Update != null) updaters.Add(c);
        if (m.LateUpdate != null) lateUpdaters.Add(c);
        if (m.OnGUI != null) guiUsers.Add(c);
    }

    internal static object Send(Component c, MethodInfo m)
    {
        if (m is null) return null;
        try { return m.Invoke(c, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        catch (Exception e) { Debug.LogException(e); }
        return null;
    }

    static bool Enabled(Component c) => c is not Behaviour b || b.en;
    static bool Runs(Component c) => !c.destroyed && c.go is not null && Enabled(c) && c.go.activeInHierarchy;

    internal static void Awaken(Component c)
    {
        Send(c, c.msgs.Awake);
        c.awoken = true;
        if (c.destroyed) return;
        if (Runs(c)) Send(c, c.msgs.OnEnable);
        pendingStart.Add(c);
    }

    internal static List<(GameObject g, bool active)> Snap(GameObject g)
    {
        var l = new List<(GameObject, bool)>();
        void Walk(GameObject x) { l.Add((x, x.activeInHierarchy)); foreach (var k in x.tr.kids) Walk(k.go); }
        Walk(g);
        return l;
    }

    internal static void Apply(List<(GameObject g, bool active)> before)
    {
        foreach (var (g, was) in before)
        {
            bool now = g.activeInHierarchy;
            if (g.destroyed || now == was) continue;
            foreach (var c in g.comps.ToArray())
            {
                if (c.destroyed) continue;
                if (now) { if (!c.awoken) Awaken(c); else if (Enabled(c)) Send(c, c.msgs.OnEnable); }
                else { if (c.awoken && Enabled(c)) Send(c, c.msgs.OnDisable); if (c is MonoBehaviour mb) StopAll(mb); }
            }
        }
    }

    internal static void ChildrenChanged(Transform p)
    {
        if (p.destroyed || p.go is null) return;
        foreach (var c in p.go.comps.ToArray()) if (c.awoken && Runs(c)) Send(c, c.msgs.OnTransformChildrenChanged);
    }

    internal static void DestroyNow(Object o)
    {
        if (!o) return;
        dirty = true;
        if (o is GameObject g)
        {
            var all = Snap(g);
            foreach (var (x, _) in all) foreach (var c in x.comps.ToArray()) if (c.awoken && Runs(c)) Send(c, c.msgs.OnDisable);
            foreach (var (x, _) in all)
            {
                foreach (var c in x.comps.ToArray())
                {
                    if (c.destroyed) continue;
                    if (c is MonoBehaviour mb) StopAll(mb);
                    if (c.awoken) Send(c, c.msgs.OnDestroy);
                    c.destroyed = true;
                }
                x.destroyed = true;
            }
            var p = g.tr.par;
            if (p is not null) { p.kids.Remove(g.tr); g.tr.par = null; ChildrenChanged(p); }
        }
        else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
        else if (o is Component c)
        {
            if (c.awoken && Runs(c)) Send(c, c.msgs.OnDisable);
            if (c is MonoBehaviour mb) StopAll(mb);
            if (c.awoken) Send(c, c.msgs.OnDestroy);
            c.destroyed = true;
            c.go?.comps.Remove(c);
        }
        else o.destroyed = true;
    }

    internal static void Step(Coroutine co)
    {
        while (!co.done)
        {
            var top = co.stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); Finish(co); return; }
            if (!more)
            {
                co.stack.Pop();
                if (co.stack.Count == 0) { co.done = true; return; }
                continue;
            }
            var y = top.Current;
            if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
            co.wait = y;
            co.frame = inTick ? Time.frameCount : Time.frameCount - 1;
            co.stamp = stamp;
            co.until = y is WaitForSeconds w ? Time.t + w.seconds : y is WaitForSecondsRealtime r ? Time.rt + r.waitTime : 0;
            return;
        }
    }

    internal static void Finish(Coroutine co)
    {
        if (co.done) return;
        co.done = true;
        while (co.stack.Count > 0) try { (co.stack.Pop() as IDisposable)?.Dispose(); } catch (Exception e) { Debug.LogException(e); }
    }

    internal static void StopAll(MonoBehaviour mb) { foreach (var c in coroutines.ToArray()) if (c.owner == (object)mb) Finish(c); }

    static bool Ready(Coroutine co) => co.frame < Time.frameCount && co.wait switch
    {
        WaitForSeconds => Time.t >= co.until,
        WaitForSecondsRealtime => Time.rt >= co.until,
        WaitForEndOfFrame => false,
        Coroutine c => c.done,
        AsyncOperation a => a.isDone,
        _ => true
    };

    static void Resume(Func<Coroutine, bool> ready)
    {
        foreach (var co in coroutines.ToArray())
        {
            if (co.done) continue;
            if (!co.owner || !co.owner.go.activeInHierarchy) { Finish(co); continue; }
            if (ready(co)) Step(co);
        }
        coroutines.RemoveAll(c => c.done);
    }

    static void Phase(List<Component> list, Func<Messages, MethodInfo> pick)
    {
        foreach (var c in list.ToArray()) if (c.started && Runs(c)) Send(c, pick(c.msgs));
    }

    public static void Tick()
    {
        inTick = true;
        // A key given to PressKey counts as down for exactly one frame and as up in the next frame
        // unless pressed again; Unity instead keeps a key held until it is physically released.
        keysUp.UnionWith(keysLast); keysUp.ExceptWith(keysNext); keysDown.UnionWith(keysNext); keysNext.Clear();
        clicks.Clear(); clicks.AddRange(clicksNext); clicksNext.Clear();
        typed = typedNext; typedNext = null;
        try
        {
            foreach (var c in pendingStart.ToArray())
            {
                if (c.destroyed) { pendingStart.Remove(c); continue; }
                if (!Runs(c)) continue;
                pendingStart.Remove(c);
                c.started = true;
                if (Send(c, c.msgs.Start) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            Phase(updaters, m => m.Update);
            stamp++;
            Resume(Ready);
            Phase(lateUpdaters, m => m.LateUpdate);
            Phase(guiUsers, m => m.OnGUI);
            stamp++;
            int eof = stamp;
            Resume(co => co.wait is WaitForEndOfFrame && co.stamp < eof);
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroyQueue.Where(d => d.at <= Time.time).ToList();
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(d => d.at <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
            if (dirty)
            {
                dirty = false;
                Object.live.RemoveAll(o => o.destroyed);
                foreach (var l in new[] { updaters, lateUpdaters, guiUsers }) l.RemoveAll(c => c.destroyed);
            }
        }
        finally
        {
            inTick = false;
            keysLast.Clear(); keysLast.UnionWith(keysDown); keysDown.Clear(); keysUp.Clear();
            clicks.Clear(); typed = null;
            Time.frameCount++;
            Time.t += FrameDeltaTime * Time.timeScale;
            Time.ut += FrameDeltaTime;
            Time.rt += FrameDeltaTime;
        }
    }

    public static int Run(int frames)
    {
        int n = 0;
        while (n < frames && !QuitRequested) { Tick(); n++; }
        return n;
    }

    public static void Reset()
    {
        foreach (var g in Object.live.OfType<GameObject>().Where(g => g.tr?.par is null).ToArray()) DestroyNow(g);
        foreach (var o in Object.live.ToArray()) DestroyNow(o);
        foreach (var c in coroutines.ToArray()) Finish(c);
        Object.live.Clear(); coroutines.Clear(); destroyQueue.Clear(); pendingStart.Clear();
        updaters.Clear(); lateUpdaters.Clear(); guiUsers.Clear();
        Time.t = Time.ut = Time.rt = 0; Time.frameCount = 0; Time.timeScale = 1f;
        keysDown.Clear(); keysNext.Clear(); keysUp.Clear(); keysLast.Clear(); clicks.Clear(); clicksNext.Clear(); typed = typedNext = null;
        QuitRequested = false;
        Application.ClearHandlers();
        SceneManagement.SceneManager.Reset();
        GUI.matrix = Matrix4x4.identity; GUI.color = Color.white; GUI.enabled = true;
    }

    public static void PressKey(KeyCode key) => keysNext.Add(key);
    public static void Click(string label) => clicksNext.Add(label);
    public static void Type(string text) => typedNext = text;

    internal static bool TakeClick(string label) => label != null && clicks.Remove(label);
}
