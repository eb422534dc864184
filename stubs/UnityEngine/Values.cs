// Stand-in for the Unity engine, not the engine: vectors, maths, clocks, bodies, particles, and GUI
// as text (a label is written to standard output instead of drawn). Only what PitSave calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this * (1f / m) : zero; } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        // Equal within a relative 1e-6, or a tiny absolute margin near zero.
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1e-44f);
        }
    }

    // Advanced only by Engine.Step; nothing pauses here, so both clocks move together.
    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    // Velocities are held as set; there is no simulation to move the body.
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    // Only its playing state: nothing is emitted or drawn.
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextAnchor { MiddleRight = 5 }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        // Writes the text and its colour's alpha instead of drawing them.
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Console.WriteLine("[gui] " + text + " alpha=" + style.normal.textColor.a.ToString("F2", CultureInfo.InvariantCulture));
        }
    }

    // A fixed 1920x1080 screen.
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    // One scene, the default name of a new one.
    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = "SampleScene" }; }
    }
}
