// Stand-in for the Unity engine's math types (UnityEngine: Vector2, Vector3, Quaternion, Rect, Mathf); not the engine.
using System;
using System.Globalization;

namespace UnityEngine {

public static class Mathf {
    public const float PI = (float)Math.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI, Infinity = float.PositiveInfinity, Epsilon = float.Epsilon;
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Abs(float f) => Math.Abs(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Max(float a, float b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Floor(float f) => (float)Math.Floor(f);
    public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8);
    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0, length);
    public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360); return d > 180 ? d - 360 : d; }
    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
}

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 right => new(1, 0, 0);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => Mathf.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    /// <summary>
    /// This stub has no == or != operators; Unity's Vector3 == compares within a small tolerance,
    /// while Equals compares exactly, as here.
    /// </summary>
    public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0, 0, 0, 1);

    /// <summary>As the engine: z, then x, then y (degrees).</summary>
    public static Quaternion Euler(float x, float y, float z) {
        float hx = x * Mathf.Deg2Rad / 2, hy = y * Mathf.Deg2Rad / 2, hz = z * Mathf.Deg2Rad / 2;
        var qx = new Quaternion(Mathf.Sin(hx), 0, 0, Mathf.Cos(hx));
        var qy = new Quaternion(0, Mathf.Sin(hy), 0, Mathf.Cos(hy));
        var qz = new Quaternion(0, 0, Mathf.Sin(hz), Mathf.Cos(hz));
        return qy * qx * qz;
    }
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    /// <summary>Each angle in 0..360, as the engine gives them.</summary>
    public Vector3 eulerAngles {
        get {
            float m12 = 2 * (y * z - w * x);
            float ex, ey, ez;
            if (Math.Abs(m12) < 0.99999f) {
                ex = (float)Math.Asin(-m12);
                ey = (float)Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                ez = (float)Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
            } else {
                ex = m12 < 0 ? Mathf.PI / 2 : -Mathf.PI / 2;
                ey = (float)Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                ez = 0;
            }
            return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
        }
    }
    static float Wrap(float a) { a %= 360; if (a < 0) a += 360; return a >= 360 ? 0 : a; }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
        var f = forward.normalized;
        if (f.sqrMagnitude < 1e-10f) return identity;
        var r = Vector3.Cross(up, f).normalized;
        if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f).normalized;
        var u = Vector3.Cross(f, r);
        float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
        float tr = m00 + m11 + m22;
        Quaternion q;
        if (tr > 0) { float s = Mathf.Sqrt(tr + 1) * 2; q = new((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4); }
        else if (m00 > m11 && m00 > m22) { float s = Mathf.Sqrt(1 + m00 - m11 - m22) * 2; q = new(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
        else if (m11 > m22) { float s = Mathf.Sqrt(1 + m11 - m00 - m22) * 2; q = new((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s); }
        else { float s = Mathf.Sqrt(1 + m22 - m00 - m11) * 2; q = new((m02 + m20) / s, (m12 + m21) / s, s / 4, (m10 - m01) / s); }
        return q.Normalized();
    }
    public void SetLookRotation(Vector3 view) => this = LookRotation(view);

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    public static Quaternion Inverse(Quaternion q) { float n = Dot(q, q); return n > 0 ? new(-q.x / n, -q.y / n, -q.z / n, q.w / n) : q; }
    public static float Angle(Quaternion a, Quaternion b) {
        float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
        return d > 1 - 1e-6f ? 0 : (float)Math.Acos(d) * 2 * Mathf.Rad2Deg;
    }
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
        t = Mathf.Clamp01(t);
        float d = Dot(a, b);
        if (d < 0) { b = new(-b.x, -b.y, -b.z, -b.w); d = -d; }
        float wa, wb;
        if (d > 0.9995f) { wa = 1 - t; wb = t; }
        else { float th = (float)Math.Acos(d), s = (float)Math.Sin(th); wa = (float)Math.Sin((1 - t) * th) / s; wb = (float)Math.Sin(t * th) / s; }
        return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb).Normalized();
    }
    Quaternion Normalized() { float m = Mathf.Sqrt(Dot(this, this)); return m > 0 ? new(x / m, y / m, z / m, w / m) : identity; }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v) {
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

public struct Rect {
    /// <summary>
    /// All four arguments are dropped and the struct holds no position or size, unlike Unity's
    /// Rect, which stores x, y, width and height.
    /// </summary>
    public Rect(float x, float y, float width, float height) { }
}
}
