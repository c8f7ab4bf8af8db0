// Stand-in for the engine's Mesh and MeshFilter: vertex arrays kept as copies, bounds and normals/tangents by plain formulas.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine;

public partial class Mesh : Object
{
    Vector3[] v = new Vector3[0], n = new Vector3[0];
    Vector4[] t = new Vector4[0];
    Color[] c = new Color[0];
    Vector2[][] uvs = new Vector2[8][];
    List<int[]> subs = new() { new int[0] };
    internal Object owner;

    public Mesh() { }

    protected override void OnCloned() { uvs = (Vector2[][])uvs.Clone(); subs = new(subs); owner = null; }

    static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
    Vector2[] UV(int i) => Copy(uvs[i]);

    public IndexFormat indexFormat { get; set; }
    public Bounds bounds { get; set; }
    public int vertexCount => v.Length;
    public int subMeshCount
    {
        get => subs.Count;
        set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && value < subs.Count) subs.RemoveRange(value, subs.Count - value); }
    }

    public Vector3[] vertices { get => Copy(v); set { v = Copy(value); RecalculateBounds(); } }
    public Vector3[] normals { get => Copy(n); set => n = Copy(value); }
    public Vector4[] tangents { get => Copy(t); set => t = Copy(value); }
    public Color[] colors { get => Copy(c); set => c = Copy(value); }
    public Color32[] colors32 { get => Array.ConvertAll(c, x => (Color32)x); set => c = value == null ? new Color[0] : Array.ConvertAll(value, x => (Color)x); }
    public Vector2[] uv { get => UV(0); set => uvs[0] = Copy(value); }
    public Vector2[] uv2 { get => UV(1); set => uvs[1] = Copy(value); }
    public int[] triangles { get => subs.SelectMany(x => x).ToArray(); set { subs = new() { Copy(value) }; RecalculateBounds(); } }

    public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
    public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
    public void SetNormals(List<Vector3> inNormals) => n = inNormals.ToArray();
    public void SetNormals(Vector3[] inNormals) => normals = inNormals;
    public void SetColors(List<Color> inColors) => c = inColors.ToArray();
    public void SetColors(Color[] inColors) => colors = inColors;
    public void SetUVs(int channel, List<Vector2> uvs) => this.uvs[channel] = uvs.ToArray();
    public void SetUVs(int channel, Vector2[] uvs) => this.uvs[channel] = Copy(uvs);
    public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetTriangles(triangles.ToArray(), submesh, calculateBounds, baseVertex);
    public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
    {
        if (subMeshCount <= submesh) subMeshCount = submesh + 1;
        subs[submesh] = triangles.Select(i => i + baseVertex).ToArray();
        if (calculateBounds) RecalculateBounds();
    }
    public int[] GetTriangles(int submesh) => Copy(subs[submesh]);

    public void Clear(bool keepVertexLayout = true)
    {
        v = new Vector3[0]; n = new Vector3[0]; t = new Vector4[0]; c = new Color[0];
        uvs = new Vector2[8][]; subs = new() { new int[0] }; bounds = default;
    }

    public void RecalculateBounds()
    {
        if (v.Length == 0) { bounds = default; return; }
        var b = new Bounds(v[0], Vector3.zero);
        foreach (var p in v) b.Encapsulate(p);
        bounds = b;
    }

    public void RecalculateNormals()
    {
        var sum = new Vector3[v.Length];
        foreach (var s in subs) for (int i = 0; i + 2 < s.Length; i += 3)
        {
            var f = Vector3.Cross(v[s[i + 1]] - v[s[i]], v[s[i + 2]] - v[s[i]]);
            sum[s[i]] += f; sum[s[i + 1]] += f; sum[s[i + 2]] += f;
        }
        n = Array.ConvertAll(sum, x => x.normalized);
    }

    public void RecalculateTangents()
    {
        var uv = uvs[0];
        var tan = new Vector3[v.Length]; var bit = new Vector3[v.Length];
        if (uv != null && uv.Length == v.Length) foreach (var s in subs) for (int i = 0; i + 2 < s.Length; i += 3)
        {
            int a = s[i], b = s[i + 1], d = s[i + 2];
            Vector3 e1 = v[b] - v[a], e2 = v[d] - v[a];
            float u1 = uv[b].x - uv[a].x, v1 = uv[b].y - uv[a].y, u2 = uv[d].x - uv[a].x, v2 = uv[d].y - uv[a].y, r = u1 * v2 - u2 * v1;
            if (r == 0f) continue;
            Vector3 sd = (e1 * v2 - e2 * v1) / r, td = (e2 * u1 - e1 * u2) / r;
            tan[a] += sd; tan[b] += sd; tan[d] += sd; bit[a] += td; bit[b] += td; bit[d] += td;
        }
        t = new Vector4[v.Length];
        for (int i = 0; i < v.Length; i++)
        {
            var nn = i < n.Length ? n[i] : Vector3.zero;
            var o = (tan[i] - nn * Vector3.Dot(nn, tan[i])).normalized;
            t[i] = new Vector4(o.x, o.y, o.z, Vector3.Dot(Vector3.Cross(nn, tan[i]), bit[i]) < 0f ? -1f : 1f);
        }
    }

    public void MarkDynamic() { }
    /// <summary>
    /// Both MarkDynamic and UploadMeshData do nothing in this stub. In Unity, UploadMeshData with
    /// markNoLongerReadable set to true drops the CPU-side copy, so the mesh data can no longer be
    /// read; here every array stays readable.
    /// </summary>
    public void UploadMeshData(bool markNoLongerReadable) { }

    internal void CopyFrom(Mesh m)
    {
        if (!m) { Clear(); return; }
        v = m.v; n = m.n; t = m.t; c = m.c; uvs = (Vector2[][])m.uvs.Clone(); subs = new(m.subs); bounds = m.bounds; indexFormat = m.indexFormat;
    }
}

public partial class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }

    public Mesh mesh
    {
        get
        {
            var m = sharedMesh;
            if (m && m.owner == this) return m;
            var copy = m ? Instantiate(m) : new Mesh();
            if (m) copy.name = m.name + " Instance";
            copy.owner = this;
            return sharedMesh = copy;
        }
        set => sharedMesh = value;
    }
}
