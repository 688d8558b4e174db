// Stand-in simple del motor Unity (no es Unity): los tipos de valor que usan los scripts de src/,
// con la cuenta de verdad y solo los miembros que se llaman.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Only the members listed exist here; Unity's Mathf also has many more, such as Repeat and
    /// Approximately.
    /// </summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : (v > max ? max : v);
        public static int Clamp(int v, int min, int max) => v < min ? min : (v > max ? max : v);
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float InverseLerp(float a, float b, float v) => a == b ? 0f : Clamp01((v - a) / (b - a));

        public static float MoveTowards(float actual, float destino, float paso)
        {
            if (Math.Abs(destino - actual) <= paso) return destino;
            return actual + Math.Sign(destino - actual) * paso;
        }

        public static float PingPong(float t, float largo)
        {
            float ciclo = t - (float)Math.Floor(t / (largo * 2f)) * largo * 2f;
            return largo - Math.Abs(ciclo - largo);
        }

        public static float SmoothStep(float desde, float hasta, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return desde + (hasta - desde) * t;
        }
    }

    public static class Random
    {
        static System.Random azar = new System.Random();

        /// <summary>
        /// Seeding replaces the generator with System.Random, so the same seed gives a different
        /// sequence of numbers than Unity's generator does.
        /// </summary>
        public static void InitState(int semilla) => azar = new System.Random(semilla);

        /// <summary>Entre 0 y 1, los dos extremos incluidos.</summary>
        public static float value => azar.Next(0, 16777217) / 16777216f;

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max) => max <= min ? min : azar.Next(min, max);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? new Vector2(x / m, y / m) : zero;
            }
        }

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
        public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.x / f, a.y / f);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object otro) => otro is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    }

    /// <summary>
    /// Only the members listed exist; Unity's Vector3 also has Dot, Cross, Normalize, normalized
    /// and more.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        public static Vector3 MoveTowards(Vector3 actual, Vector3 destino, float paso)
        {
            Vector3 falta = destino - actual;
            float largo = falta.magnitude;
            if (largo <= paso || largo == 0f) return destino;
            return actual + falta / largo * paso;
        }

        /// <summary>Producto componente a componente (para las escalas de Transform).</summary>
        internal static Vector3 Escalar(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object otro) => otro is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);

    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Grados; gira primero en z, después en x y por último en y, como Unity.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion Eje(float grados, float ex, float ey, float ez)
            {
                float mitad = grados * Mathf.PI / 360f, s = Mathf.Sin(mitad);
                return new Quaternion(ex * s, ey * s, ez * s, Mathf.Cos(mitad));
            }
            return Multiplicar(Eje(y, 0, 1, 0), Multiplicar(Eje(x, 1, 0, 0), Eje(z, 0, 0, 1)));
        }

        internal static Quaternion Multiplicar(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Quaternion Inversa(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = Multiplicar(Multiplicar(q, new Quaternion(v.x, v.y, v.z, 0f)), Inversa(q));
            return new Vector3(r.x, r.y, r.z);
        }

        /// <summary>
        /// Unity compares the raw dot product with 1 minus its epsilon; this stub takes its
        /// absolute value, so a quaternion and its negation (the same rotation) count as equal here
        /// but not in Unity.
        /// </summary>
        public static bool operator ==(Quaternion a, Quaternion b) =>
            Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 1f - 1e-6f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public override bool Equals(object otro) => otro is Quaternion q && this == q;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    /// <summary>
    /// Unity's Color also has named colors such as red and grey and conversions to and from
    /// Vector4; here only white, black and clear exist.
    /// </summary>
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float f) => new Color(x.r * f, x.g * f, x.b * f, x.a * f);
        public static Color operator /(Color x, float f) => new Color(x.r / f, x.g / f, x.b / f, x.a / f);
        public static bool operator ==(Color x, Color y) =>
            Math.Abs(x.r - y.r) < 1e-5f && Math.Abs(x.g - y.g) < 1e-5f && Math.Abs(x.b - y.b) < 1e-5f && Math.Abs(x.a - y.a) < 1e-5f;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object otro) => otro is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2 punto) => punto.x >= xMin && punto.x < xMax && punto.y >= yMin && punto.y < yMax;

        /// <summary>La parte común de dos rectángulos (ancho o alto 0 si no se tocan).</summary>
        internal static Rect Interseccion(Rect a, Rect b)
        {
            float x0 = Math.Max(a.xMin, b.xMin), y0 = Math.Max(a.yMin, b.yMin);
            float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
            return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
        }

    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    /// <summary>Solo traslación, giro y escala: lo que arma GUI.matrix.</summary>
    public struct Matrix4x4
    {
        /// <summary>
        /// Unlike Unity's sixteen-float matrix, this keeps translation, rotation and scale as
        /// separate parts and offers no element access, matrix product or general inverse; only TRS
        /// and identity build it.
        /// </summary>
        Vector3 traslacion;
        Quaternion giro;
        Vector3 escala;

        public static Matrix4x4 identity => TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, 1f));

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4 { traslacion = pos, giro = q, escala = s };

        internal Vector3 Aplicar(Vector3 p) => traslacion + giro * Vector3.Escalar(escala, p);

        internal Vector3 Deshacer(Vector3 p)
        {
            Vector3 v = Quaternion.Inversa(giro) * (p - traslacion);
            return new Vector3(v.x / escala.x, v.y / escala.y, escala.z == 0f ? 0f : v.z / escala.z);
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c)
        {
            Color32 b = c;
            return b.r.ToString("X2") + b.g.ToString("X2") + b.b.ToString("X2");
        }

        public static string ToHtmlStringRGBA(Color c)
        {
            Color32 b = c;
            return ToHtmlStringRGB(c) + b.a.ToString("X2");
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity sends warnings to its log and console; this stub only prints the message to
        /// standard error with a fixed prefix.
        /// </summary>
        public static void LogWarning(object mensaje) => Console.Error.WriteLine("Advertencia: " + mensaje);
    }
}
