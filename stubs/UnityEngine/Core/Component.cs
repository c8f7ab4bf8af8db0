// Stand-in for the engine's Component, Behaviour and MonoBehaviour: components on a GameObject, enabled state and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public partial class Component : Object
{
    internal GameObject go;
    internal bool awoken, started;
    internal EngineLoop.Messages msgs;

    internal override Object NameOwner => go is null ? this : go;
    public GameObject gameObject => go;
    public Transform transform => go?.tr;
    public string tag { get => go.tag; set => go.tag = value; }
    public bool CompareTag(string t) => go.CompareTag(t);

    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public void GetComponents<T>(List<T> results) => go.GetComponents(results);
    public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => go.GetComponentsInChildren(includeInactive, result);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
}

public partial class Behaviour : Component
{
    internal bool en = true;

    public bool enabled
    {
        get => en;
        set
        {
            if (en == value) return;
            en = value;
            if (!awoken || go is null || !go.activeInHierarchy) return;
            EngineLoop.Send(this, value ? msgs.OnEnable : msgs.OnDisable);
        }
    }

    public bool isActiveAndEnabled => en && go is not null && go.activeInHierarchy;
}

public partial class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (go is null || !go.activeInHierarchy) { Debug.LogError("StartCoroutine ignored: '" + name + "' is inactive"); return null; }
        var co = new Coroutine { owner = this, root = routine };
        co.stack.Push(routine);
        EngineLoop.coroutines.Add(co);
        EngineLoop.Step(co);
        return co;
    }

    public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) EngineLoop.Finish(routine); }
    public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineLoop.coroutines.Where(c => c.owner == this && c.root == routine).ToArray()) EngineLoop.Finish(c); }
    public void StopAllCoroutines() => EngineLoop.StopAll(this);
}
