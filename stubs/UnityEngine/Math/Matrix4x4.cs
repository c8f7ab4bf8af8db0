// Stand-in for the engine's Matrix4x4: a column-major 4x4 matrix with the standard TRS, product and inverse formulas.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public partial struct Matrix4x4
{
    public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

    public static Matrix4x4 zero => default;
    public static Matrix4x4 identity => new() { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

    public float this[int row, int column] { get => this[row + column * 4]; set => this[row + column * 4] = value; }
    public float this[int index]
    {
        get => (uint)index < 16 ? Unsafe.Add(ref m00, index) : throw new IndexOutOfRangeException("Invalid matrix index!");
        set { if ((uint)index >= 16) throw new IndexOutOfRangeException("Invalid matrix index!"); Unsafe.Add(ref m00, index) = value; }
    }
    public Vector4 GetColumn(int i) => new(this[0, i], this[1, i], this[2, i], this[3, i]);

    public static Matrix4x4 Scale(Vector3 v) => new() { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
        Vector3 c0 = q * new Vector3(s.x, 0, 0), c1 = q * new Vector3(0, s.y, 0), c2 = q * new Vector3(0, 0, s.z);
        return new Matrix4x4
        {
            m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z,
            m02 = c2.x, m12 = c2.y, m22 = c2.z, m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
        };
    }

    public Vector3 lossyScale => new(((Vector3)GetColumn(0)).magnitude, ((Vector3)GetColumn(1)).magnitude, ((Vector3)GetColumn(2)).magnitude);
    public Quaternion rotation => Quaternion.FromBasis(((Vector3)GetColumn(0)).normalized, ((Vector3)GetColumn(1)).normalized, ((Vector3)GetColumn(2)).normalized);
    public Matrix4x4 transpose
    {
        get { Matrix4x4 t = default; for (int i = 0; i < 16; i++) t[i / 4, i % 4] = this[i]; return t; }
    }
    public Matrix4x4 inverse
    {
        get
        {
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = this[r, c]; a[r, r + 4] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-12) return zero;
                for (int k = 0; k < 8; k++) (a[p, k], a[c, k]) = (a[c, k], a[p, k]);
                double pv = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= pv;
                for (int r = 0; r < 4; r++)
                    if (r != c) { double f = a[r, c]; for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k]; }
            }
            Matrix4x4 o = default;
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) o[r, c] = (float)a[r, c + 4];
            return o;
        }
    }

    public Vector3 MultiplyPoint(Vector3 p)
    {
        float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
        // When w is zero this stub skips the divide, unlike Unity, which divides anyway and yields
        // infinities or NaN.
        return w == 0f ? MultiplyPoint3x4(p) : MultiplyPoint3x4(p) / w;
    }
    public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);
    public Vector3 MultiplyVector(Vector3 v) => new(
        m00 * v.x + m01 * v.y + m02 * v.z,
        m10 * v.x + m11 * v.y + m12 * v.z,
        m20 * v.x + m21 * v.y + m22 * v.z);

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        Matrix4x4 o = default;
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                o[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
        return o;
    }
}
