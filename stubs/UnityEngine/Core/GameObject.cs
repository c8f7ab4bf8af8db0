// Stand-in for the engine's GameObject: a named node holding components, with activation, layer, tag and component lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

public partial class GameObject : Object
{
    internal readonly List<Component> comps = new();
    internal Transform tr;
    internal bool selfActive = true;
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag here; Unity throws for a tag not defined in the tag manager.
    /// </summary>
    public string tag { get; set; } = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, true) { tr = new Transform(); Attach(tr); }
    public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
    internal GameObject(string name, bool bare) { nm = name; }

    public Transform transform => tr;
    public GameObject gameObject => this;
    public bool activeSelf => selfActive;
    public bool activeInHierarchy => selfActive && (tr?.par is null || tr.par.go.activeInHierarchy);
    public bool CompareTag(string t) => tag == t;

    public void SetActive(bool value)
    {
        if (selfActive == value) return;
        var before = EngineLoop.Snap(this);
        selfActive = value;
        EngineLoop.Apply(before);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var q in r.types) if (q != null && GetComponent(q) is null) AddComponent(q);
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (type.IsInstanceOfType(tr)) return tr;
            var n = (Transform)Activator.CreateInstance(type, true);
            var old = tr;
            n.go = this; n.localPosition = old.localPosition; n.localRotation = old.localRotation; n.localScale = old.localScale;
            n.par = old.par; n.kids = old.kids;
            foreach (var k in n.kids) k.par = n;
            if (n.par is not null) n.par.kids[n.par.kids.IndexOf(old)] = n;
            comps[comps.IndexOf(old)] = n; tr = n; old.destroyed = true;
            if (activeInHierarchy) EngineLoop.Awaken(n);
            return n;
        }
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        return c;
    }

    void Attach(Component c)
    {
        c.go = this; comps.Add(c);
        if (activeInHierarchy) EngineLoop.Awaken(c);
    }

    public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
    public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(comps.OfType<T>()); }
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    void Collect<T>(List<T> l, bool inactive, bool first)
    {
        if (!inactive && !activeInHierarchy) return;
        foreach (var c in comps) if (c is T t) { l.Add(t); if (first) return; }
        foreach (var k in tr.kids) { k.go.Collect(l, inactive, first); if (first && l.Count > 0) return; }
    }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive, false); return l.ToArray(); }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); Collect(result, includeInactive, false); }
    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive)
    {
        for (var t = tr; t is not null; t = t.par)
            if (includeInactive || t.go.activeInHierarchy) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
        return default;
    }
    public T[] GetComponentsInParent<T>(bool includeInactive = false)
    {
        var l = new List<T>();
        for (var t = tr; t is not null; t = t.par) if (includeInactive || t.go.activeInHierarchy) l.AddRange(t.go.comps.OfType<T>());
        return l.ToArray();
    }

    public static GameObject Find(string name)
    {
        var parts = name.TrimStart('/').Split('/', 2);
        foreach (var g in Live(false).OfType<GameObject>())
            if (g.tr.par is null && g.nm == parts[0]) { if (parts.Length == 1) return g; var t = g.tr.Find(parts[1]); if (t) return t.go; }
        return parts.Length == 1 ? Live(false).OfType<GameObject>().FirstOrDefault(g => g.nm == name) : null;
    }

    static readonly Dictionary<PrimitiveType, Mesh> primitiveMeshes = new();
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var g = new GameObject(type.ToString());
        if (!primitiveMeshes.TryGetValue(type, out var mesh) || !mesh)
        {
            Vector3 e = type switch { PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(.5f, 1f, .5f), PrimitiveType.Plane => new Vector3(5f, 0f, 5f), PrimitiveType.Quad => new Vector3(.5f, .5f, 0f), _ => new Vector3(.5f, .5f, .5f) };
            // The mesh holds only the eight corners of a box around the shape, with no triangles,
            // normals or UVs; Unity builds full geometry for each primitive.
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
            primitiveMeshes[type] = mesh = new Mesh { name = type.ToString(), vertices = v };
            mesh.RecalculateBounds();
        }
        g.AddComponent<MeshFilter>().sharedMesh = mesh;
        g.AddComponent<MeshRenderer>();
        // Sphere gets a CapsuleCollider and Plane and Quad get no collider here; Unity gives a
        // sphere a SphereCollider and both Plane and Quad a MeshCollider.
        if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
        else if (type != PrimitiveType.Plane && type != PrimitiveType.Quad) g.AddComponent<CapsuleCollider>();
        return g;
    }
}
