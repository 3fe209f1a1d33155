// Part of the stand-in for the Unity engine: math value types (Unity conventions: degrees, left-handed, Euler order Z, X, Y).
using System.Runtime.CompilerServices;
using NQ = System.Numerics.Quaternion;
using NV = System.Numerics.Vector3;
using NM = System.Numerics.Matrix4x4;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0f) { }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).N.Length();
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float dist = Distance(target, current);
            if (dist == 0f || (maxDistanceDelta >= 0f && dist <= maxDistanceDelta)) return target;
            return current + d * (maxDistanceDelta / dist);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).N.LengthSquared() < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => System.HashCode.Combine(x, y, z);

        internal NV N => new NV(x, y, z);
        internal static Vector3 U(NV v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Angles in degrees, each in 0..360; the rotation is Z first, then X, then Y.
        public Vector3 eulerAngles
        {
            get
            {
                float m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (x * x + z * z), cx = System.MathF.Sqrt(m10 * m10 + m11 * m11), ey, ez;
                float ex = System.MathF.Atan2(-2f * (y * z - w * x), cx);
                if (cx > 1e-4f)
                {
                    ey = System.MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    ez = System.MathF.Atan2(m10, m11);
                }
                else
                {
                    ey = System.MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                    ez = 0f;
                }
                return new Vector3(Deg(ex), Deg(ey), Deg(ez));
            }
        }

        static float Deg(float rad)
        {
            float a = rad * Mathf.Rad2Deg % 360f;
            return a < 0f ? a + 360f : a;
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            const float r = Mathf.PI / 180f;
            return U(NQ.CreateFromYawPitchRoll(y * r, x * r, z * r));
        }
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => U(NQ.Slerp(a.N, b.N, Mathf.Clamp01(t)));
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => U(a.N * b.N);
        public static Vector3 operator *(Quaternion q, Vector3 p) => Vector3.U(NV.Transform(p.N, q.N));
        public static bool operator ==(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 1f - 1e-6f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public override bool Equals(object o) => o is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
        public override int GetHashCode() => System.HashCode.Combine(x, y, z, w);

        internal NQ N => new NQ(x, y, z, w);
        static Quaternion U(NQ q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    }

    // Column-vector matrix as Unity's; the fields are stored column by column (m00, m10, m20, m30, m01, ...),
    // which is exactly the memory layout of System.Numerics.Matrix4x4 (its transpose, for row vectors).
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public Matrix4x4(Vector4 c0, Vector4 c1, Vector4 c2, Vector4 c3)
        {
            m00 = c0.x; m10 = c0.y; m20 = c0.z; m30 = c0.w;
            m01 = c1.x; m11 = c1.y; m21 = c1.z; m31 = c1.w;
            m02 = c2.x; m12 = c2.y; m22 = c2.z; m32 = c2.w;
            m03 = c3.x; m13 = c3.y; m23 = c3.z; m33 = c3.w;
        }

        /// <summary>
        /// This indexer has no range check: Unity's Matrix4x4 indexer throws
        /// IndexOutOfRangeException for a row or column outside 0..3, while this one reads or
        /// writes at the offset row + column * 4 whatever it is.
        /// </summary>
        public float this[int row, int column]
        {
            get => Unsafe.Add(ref m00, row + column * 4);
            set => Unsafe.Add(ref m00, row + column * 4) = value;
        }

        static NM N(Matrix4x4 m) => Unsafe.As<Matrix4x4, NM>(ref m);
        static Matrix4x4 U(NM m) => Unsafe.As<NM, Matrix4x4>(ref m);

        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            NM.Invert(N(m), out NM r);
            return U(r);
        }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => U(NM.CreateScale(s.N) * NM.CreateFromQuaternion(q.N) * NM.CreateTranslation(pos.N));
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => U(N(b) * N(a));
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color grey => gray;

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static void RGBToHSV(Color c, out float H, out float S, out float V)
        {
            float max = System.MathF.Max(c.r, System.MathF.Max(c.g, c.b));
            float d = max - System.MathF.Min(c.r, System.MathF.Min(c.g, c.b));
            V = max;
            S = max > 0f ? d / max : 0f;
            if (d == 0f) { H = 0f; return; }
            if (max == c.r) H = (c.g - c.b) / d;
            else if (max == c.g) H = 2f + (c.b - c.r) / d;
            else H = 4f + (c.r - c.g) / d;
            H /= 6f;
            if (H < 0f) H += 1f;
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            float h = (H - System.MathF.Floor(H)) * 6f, f = h - System.MathF.Floor(h);
            float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            switch ((int)h)
            {
                case 0: return new Color(V, t, p);
                case 1: return new Color(q, V, p);
                case 2: return new Color(p, V, t);
                case 3: return new Color(p, q, V);
                case 4: return new Color(t, p, V);
                default: return new Color(V, p, q);
            }
        }
    }

    public struct Mathf
    {
        public const float PI = System.MathF.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Rad2Deg = 57.29578f;

        public static float Sin(float f) => System.MathF.Sin(f);
        public static float Abs(float f) => System.MathF.Abs(f);
        public static float Pow(float f, float p) => System.MathF.Pow(f, p);
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Abs(target - current) <= maxDelta ? target : current + System.MathF.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        /// <summary>
        /// Range(int) hands its bounds straight to System.Random.Next, which throws
        /// ArgumentOutOfRangeException when min is greater than max, while Unity's Random.Range
        /// does not throw in that case.
        /// </summary>
        static readonly System.Random rng = new System.Random();

        // Both ends inclusive.
        public static float Range(float min, float max) => min + (max - min) * (rng.Next(0x1000001) / (float)0x1000000);
        // max exclusive.
        public static int Range(int min, int max) => rng.Next(min, max);
    }
}
