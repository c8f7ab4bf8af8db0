// Stand-in for the engine's Transform: a parent/child tree with local TRS and the world-space maths derived from it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public partial class Transform : Component, IEnumerable
{
    internal Transform par;
    internal List<Transform> kids = new();
    Vector3 lp, ls = Vector3.one;
    Quaternion lr = Quaternion.identity;

    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

    public Matrix4x4 localToWorldMatrix => par is null ? Matrix4x4.TRS(lp, lr, ls) : par.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    public Vector3 position
    {
        get => par is null ? lp : par.localToWorldMatrix.MultiplyPoint3x4(lp);
        set => lp = par is null ? value : par.worldToLocalMatrix.MultiplyPoint3x4(value);
    }
    public Quaternion rotation
    {
        get => par is null ? lr : par.rotation * lr;
        set => lr = par is null ? value : Quaternion.Inverse(par.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => par is null ? ls : Vector3.Scale(par.lossyScale, ls);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
    public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
    public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
    public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);
    public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        var d = worldPosition - position;
        if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
    }

    public Transform parent { get => par; set => SetParent(value, true); }
    public Transform root { get { var t = this; while (t.par is not null) t = t.par; return t; } }
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];
    public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
    public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t.par) if (t == p) return true; return false; }
    /// <summary>
    /// A root gives 0 here, unlike Unity, which gives its index among the scene's roots.
    /// </summary>
    public int GetSiblingIndex() => par is null ? 0 : par.kids.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        // Roots are not reordered in this stub, unlike Unity.
        if (par is null) return;
        par.kids.Remove(this); par.kids.Insert(Mathf.Clamp(index, 0, par.kids.Count), this);
        EngineLoop.ChildrenChanged(par);
    }
    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public Transform Find(string n)
    {
        var t = this;
        foreach (var s in n.Split('/'))
        {
            if (s.Length == 0) continue;
            t = t.kids.Find(k => k.go.nm == s);
            if (t is null) return null;
        }
        return t;
    }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, par) || (p is not null && p.IsChildOf(this))) return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        var before = EngineLoop.Snap(go);
        var old = par;
        old?.kids.Remove(this);
        par = p;
        p?.kids.Add(this);
        if (worldPositionStays)
        {
            position = wp; rotation = wr;
            var s = p is null ? Vector3.one : p.lossyScale;
            ls = new Vector3(s.x != 0f ? ws.x / s.x : ws.x, s.y != 0f ? ws.y / s.y : ws.y, s.z != 0f ? ws.z / s.z : ws.z);
        }
        if (old is not null) EngineLoop.ChildrenChanged(old);
        if (p is not null) EngineLoop.ChildrenChanged(p);
        EngineLoop.Apply(before);
    }
}
