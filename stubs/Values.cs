// Stand-in for the Unity engine (not Unity's code): value types, maths, time, input, logging and attributes.
using System;

namespace UnityEngine;

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    public static float Distance(Vector2 a, Vector2 b) => Vector3.Distance(a, b);
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y) : this(x, y, 0) { }
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    // Approximate, as Unity compares vectors.
    public static bool operator ==(Vector3 a, Vector3 b) => Distance(a, b) < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public static float Distance(Vector3 a, Vector3 b) {
        float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
        return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }
    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
        float d = Distance(current, target);
        return d <= maxDistanceDelta || d == 0 ? target : current + (target - current) / d * maxDistanceDelta;
    }
}

public struct Quaternion {
    /// <summary>
    /// Holds no components, so every rotation is the same value; Unity's Quaternion has x, y, z and
    /// w, and its identity (w = 1) differs from the all-zero default.
    /// </summary>
    public static Quaternion identity => new();
}

public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b) : this(r, g, b, 1) { }
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new(1, 1, 1);
    public static Color black => new(0, 0, 0);
    public static Color red => new(1, 0, 0);
    /// <summary>
    /// Compares channels exactly; Unity's Color == converts both to Vector4 and allows a small
    /// tolerance.
    /// </summary>
    public static bool operator ==(Color p, Color q) => p.r == q.r && p.g == q.g && p.b == q.b && p.a == q.a;
    public static bool operator !=(Color p, Color q) => !(p == q);
    public override bool Equals(object o) => o is Color c && this == c;
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
}

public struct LayerMask {
    public int value { get; set; }
    public static implicit operator int(LayerMask m) => m.value;
    public static implicit operator LayerMask(int v) => new LayerMask { value = v };
}

public static class Mathf {
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public static class Random {
    static int s;
    static System.Random rng = new System.Random();
    public static int seed { get => s; set { s = value; rng = new System.Random(value); } }
    public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;
    /// <summary>
    /// Never returns max here, as NextDouble stays below 1; Unity's float Range can return max too.
    /// </summary>
    public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
}

public enum SystemLanguage {
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
    Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
    Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
    Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
    ChineseTraditional, Unknown
}

public enum KeyCode { Escape = 27 }

public static class Time {
    internal static double now, real;
    public static float time => (float)now;
    public static float timeScale { get; set; } = 1;
    public static float deltaTime { get; internal set; } = 1 / 60f;
    public static float realtimeSinceStartup => (float)real;
}

public static class Input {
    public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
}

public static class Screen {
    public static int height => EngineHost.ScreenHeight;
}

public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public static class Application {
    public static int targetFrameRate { get; set; } = -1;
    public static SystemLanguage systemLanguage => EngineHost.SystemLanguage;
    public static string loadedLevelName { get; internal set; } = "";
    public static string persistentDataPath => EngineHost.PersistentDataPath;
    public static AsyncOperation LoadLevelAsync(string name) {
        var op = new AsyncOperation(name);
        Engine.loads.Add(op);
        return op;
    }
    public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
}

public sealed class SerializeField : Attribute { }

public abstract class PropertyAttribute : Attribute { }

public class HeaderAttribute : PropertyAttribute {
    /// <summary>
    /// The header text is dropped here; Unity shows it above the field in the Inspector.
    /// </summary>
    public HeaderAttribute(string header) { }
}
