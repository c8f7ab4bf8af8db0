// Stand-in for the engine's Object: a registry of live objects, destroy-as-null, deferred destroy and deep-cloning Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, HideAndDontSave = 7 }

public partial class Object
{
    internal static readonly List<Object> live = new();
    static int nextId;
    internal int id;
    internal string nm = "";
    internal bool destroyed;
    public HideFlags hideFlags;

    public Object() => Register();

    internal void Register()
    {
        id = ++nextId; destroyed = false; live.Add(this);
        if (this is Component c) EngineLoop.Track(c);
    }

    public string name { get => NameOwner.nm; set => NameOwner.nm = value; }
    internal virtual Object NameOwner => this;
    public int GetInstanceID() => id;
    public override string ToString() => name + " (" + GetType().FullName + ")";
    internal virtual long RuntimeMemorySize => 0;
    protected virtual void OnCloned() { }

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (obj) EngineLoop.destroyQueue.Add((obj, Time.time + t)); }
    public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
    /// <summary>
    /// The flag is ignored; Unity refuses to destroy an asset unless it is true.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineLoop.DestroyNow(obj);
    /// <summary>
    /// Does nothing here; Unity moves the root object into a scene that survives the loading of
    /// other scenes.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    internal static IEnumerable<Object> Live(bool includeInactive) =>
        live.Where(o => !o.destroyed && (includeInactive || o switch { GameObject g => g.activeInHierarchy, Component c => c.go is not null && c.go.activeInHierarchy, _ => true }));
    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live(includeInactive).OfType<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
    public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Live(includeInactive).OfType<T>().FirstOrDefault();
    public static Object[] FindObjectsOfType(Type type, bool includeInactive = false) => Live(includeInactive).Where(type.IsInstanceOfType).ToArray();
    public static Object FindObjectOfType(Type type, bool includeInactive = false) => Live(includeInactive).FirstOrDefault(type.IsInstanceOfType);

    public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, false, default, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, false, default, default);
    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, false, default, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, true, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, true, position, rotation);

    protected Object CloneRaw()
    {
        // MemberwiseClone copies every field, private and non-serialized ones too; Unity's
        // Instantiate copies only serialized fields and leaves the rest at their initial values.
        var o = (Object)MemberwiseClone();
        o.Register();
        return o;
    }

    static T Clone<T>(T original, Transform parent, bool worldStays, bool placed, Vector3 pos, Quaternion rot) where T : Object
    {
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject src = original as GameObject ?? (original as Component)?.go;
        if (src is null)
        {
            var a = original.CloneRaw(); a.nm = original.nm + "(Clone)"; map[original] = a;
            RemapFields(a, map); a.OnCloned();
            return (T)a;
        }
        var order = new List<GameObject>();
        var root = CloneTree(src, map, order);
        root.nm = src.nm + "(Clone)";
        var clones = map.Values.OfType<Component>().ToList();
        foreach (var c in clones) RemapFields(c, map);
        foreach (var c in clones) c.OnCloned();
        Transform rt = root.tr, st = src.tr;
        if (parent) { rt.par = parent; parent.kids.Add(rt); }
        if (placed) { rt.position = pos; rt.rotation = rot; }
        else if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
        if (parent) EngineLoop.ChildrenChanged(parent);
        foreach (var g in order)
            if (g.activeInHierarchy) foreach (var c in g.comps.ToArray()) if (!c.awoken && !c.destroyed) EngineLoop.Awaken(c);
        return (T)(original is GameObject ? root : map[original]);
    }

    static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<GameObject> order)
    {
        var g = new GameObject(src.nm, true) { layer = src.layer, tag = src.tag, selfActive = src.selfActive };
        map[src] = g; order.Add(g);
        foreach (var c in src.comps)
        {
            var k = (Component)c.CloneRaw();
            k.go = g; k.awoken = k.started = false;
            if (k is Transform t) { t.par = null; t.kids = new(); g.tr = t; }
            g.comps.Add(k); map[c] = k;
        }
        foreach (var kid in src.tr.kids)
        {
            var kg = CloneTree(kid.go, map, order);
            kg.tr.par = g.tr; g.tr.kids.Add(kg.tr);
        }
        return g;
    }

    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
    static readonly HashSet<Type> coreTypes = new() { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
    static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    static FieldInfo[] Fields(Type t)
    {
        if (fieldCache.TryGetValue(t, out var f)) return f;
        var l = new List<FieldInfo>();
        for (var b = t; b != null && !coreTypes.Contains(b); b = b.BaseType)
            l.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => !x.FieldType.IsValueType));
        return fieldCache[t] = l.ToArray();
    }

    static void RemapFields(object o, Dictionary<object, object> map)
    {
        foreach (var f in Fields(o.GetType()))
        {
            var v = f.GetValue(o);
            if (v is null) continue;
            var n = Remap(v, map);
            if (!ReferenceEquals(n, v)) f.SetValue(o, n);
        }
    }

    static object Remap(object v, Dictionary<object, object> map)
    {
        if (v is null) return null;
        if (map.TryGetValue(v, out var n)) return n;
        if (v is Object || v is string || v is Delegate) return v;
        var t = v.GetType();
        if (v is Array a)
        {
            var c = (Array)a.Clone(); map[v] = c;
            if (!t.GetElementType().IsValueType) for (int i = 0; i < c.Length; i++) c.SetValue(Remap(a.GetValue(i), map), i);
            return c;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var c = (IList)Activator.CreateInstance(t); map[v] = c;
            foreach (var x in (IList)v) c.Add(Remap(x, map));
            return c;
        }
        if (v is Events.UnityEventBase e) return map[v] = e.CloneEmpty();
        if (t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly)
        {
            var c = memberwise.Invoke(v, null); map[v] = c;
            RemapFields(c, map);
            return c;
        }
        return v;
    }
}

public partial class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// Only the constructor runs here; Unity also calls Awake and OnEnable on a newly created
    /// ScriptableObject.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}
