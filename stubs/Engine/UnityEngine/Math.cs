// Stands in for the engine's maths: Mathf, Random, vectors, quaternions, colours, rects, gradients and curves.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = 3.1415927f;

        public static float Abs(float f) => Math.Abs(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0, 1);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0;
        public static float Lerp(float a, float b, float t) => LerpUnclamped(a, b, Clamp01(t));
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Max(params float[] values) => values.Length == 0 ? 0 : values.Max();
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;

        public static float PingPong(float t, float length)
        {
            var r = Clamp(t - MathF.Floor(t / (length * 2)) * length * 2, 0, length * 2);
            return length - Math.Abs(r - length);
        }

        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        /// <summary>For sorted key times: the keys either side of `at` and the fraction between them (ends clamp).</summary>
        internal static (int lo, int hi, float f) Span(float[] times, float at)
        {
            int i = Array.FindIndex(times, x => x >= at);
            if (i > 0) return (i - 1, i, (at - times[i - 1]) / (times[i] - times[i - 1]));
            i = i < 0 ? times.Length - 1 : 0;
            return (i, i, 0);
        }
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble stays below 1, so this stub never returns maxInclusive itself, unlike Unity,
        /// where both ends can come back.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)System.Random.Shared.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? System.Random.Shared.Next(minInclusive, maxExclusive) : minInclusive;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => default;
        public static Vector2 up => new(0, 1);
        public static Vector2 down => new(0, -1);
        public static Vector2 right => new(1, 0);

        public Vector2 normalized
        {
            get
            {
                var v = this;
                v.Normalize();
                return v;
            }
        }

        public void Normalize()
        {
            var m = MathF.Sqrt(x * x + y * y);
            this = m > 1e-5f ? this / m : zero;
        }

        public static float Dot(Vector2 lhs, Vector2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        internal static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => default;
        public static Vector3 one => new(1, 1, 1);
        internal float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var d = target - current;
            var m = d.magnitude;
            return m <= maxDistanceDelta || m == 0 ? target : current + d * (maxDistanceDelta / m);
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Div(Vector3 a, Vector3 b) => new(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        internal float x, y, z, w;

        internal Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new(0, 0, 0, 1);

        /// <summary>Degrees; rotates about Z, then X, then Y, as the engine does.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            const float half = MathF.PI / 360;
            var (sx, cx) = MathF.SinCos(x * half);
            var (sy, cy) = MathF.SinCos(y * half);
            var (sz, cz) = MathF.SinCos(z * half);
            return Mul(Mul(new(0, sy, 0, cy), new(sx, 0, 0, cx)), new(0, 0, sz, cz));
        }

        internal static Quaternion Mul(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal Quaternion Inverse => new(-x, -y, -z, w);

        internal Vector3 Rotate(Vector3 v)
        {
            var q = new Vector3(x, y, z);
            var t = 2 * Vector3.Cross(q, v);
            return v + w * t + Vector3.Cross(q, t);
        }

        /// <summary>The angles Euler takes, each in [0, 360).</summary>
        internal Vector3 Euler()
        {
            var sx = Mathf.Clamp(2 * (w * x - y * z), -1, 1);
            float ey, ez = 0;
            if (Math.Abs(sx) < 0.99999f)
            {
                ey = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                ez = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
            }
            else ey = MathF.Atan2(2 * (w * y - x * z), 1 - 2 * (y * y + z * z));

            static float Deg(float rad) => ((rad * 180 / MathF.PI) % 360 + 360) % 360;
            return new Vector3(Deg(MathF.Asin(sx)), Deg(ey), Deg(ez));
        }

        internal static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            Vector3 a = from.normalized, b = to.normalized;
            var d = Vector3.Dot(a, b);
            if (d < -0.99999f)
            {
                var axis = Vector3.Cross(new Vector3(1, 0, 0), a);
                if (axis.magnitude < 1e-5f) axis = Vector3.Cross(new Vector3(0, 1, 0), a);
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0);
            }

            var c = Vector3.Cross(a, b);
            var n = MathF.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z + (1 + d) * (1 + d));
            return new Quaternion(c.x / n, c.y / n, c.z / n, (1 + d) / n);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new(1, 1, 1, 1);
        public static Color clear => new(0, 0, 0, 0);
        public static Color green => new(0, 1, 0, 1);
        public static Color red => new(1, 0, 0, 1);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator +(Color a, Color b) => new(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator *(Color a, float b) => new(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator /(Color a, float b) => new(a.r / b, a.g / b, a.b / b, a.a / b);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        internal float x, y;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float width { get; set; }
        public float height { get; set; }
        public Vector2 size { get => new(width, height); set => (width, height) = (value.x, value.y); }
    }

    public enum GradientMode { Blend, Fixed }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    /// <summary>Colour (alpha included) from the colour keys: blended between keys, or in Fixed mode the next key's.</summary>
    public class Gradient
    {
        GradientColorKey[] keys = { new(Color.white, 0), new(Color.white, 1) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])keys.Clone(); set => keys = value.OrderBy(k => k.time).ToArray(); }
        public GradientMode mode { get; set; }

        /// <summary>
        /// Alpha comes from the colour keys' own alpha in this stub, unlike Unity, which takes it
        /// from a separate set of alpha keys and ignores the colour keys' alpha.
        /// </summary>
        public Color Evaluate(float time)
        {
            if (keys.Length == 0) return Color.white;
            var (lo, hi, f) = Mathf.Span(keys.Select(k => k.time).ToArray(), time);
            return mode == GradientMode.Fixed ? keys[hi].color : Color.Lerp(keys[lo].color, keys[hi].color, f);
        }
    }

    /// <summary>
    /// Keys here hold only a time and a value, unlike Unity, whose keyframes also carry in and out
    /// tangents.
    /// </summary>
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
    }

    /// <summary>Linear between keys, the end values outside them, 0 with no keys.</summary>
    public class AnimationCurve
    {
        Keyframe[] k = Array.Empty<Keyframe>();

        public Keyframe[] keys { get => (Keyframe[])k.Clone(); set => k = value.OrderBy(x => x.time).ToArray(); }

        /// <summary>
        /// The stub draws a straight line between neighbouring keys, unlike Unity, which follows a
        /// cubic shaped by each key's tangents. So only the key values themselves match.
        /// </summary>
        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0;
            var (lo, hi, f) = Mathf.Span(k.Select(x => x.time).ToArray(), time);
            return Mathf.LerpUnclamped(k[lo].value, k[hi].value, f);
        }
    }
}
