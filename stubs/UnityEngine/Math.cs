// Stand-in for the Unity engine's value types and maths: only the members that are called.
using System;

namespace UnityEngine;

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

    public static Color white => new(1f, 1f, 1f);

    public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);

    public static Color Lerp(Color from, Color to, float t)
    {
        t = Mathf.Clamp01(t);
        return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
            from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }

    /// <summary>
    /// Prints two decimals per channel, whereas Unity's Color prints three.
    /// </summary>
    public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
}

public static class ColorUtility
{
    public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";

    private static int Byte(float v) => (int)MathF.Round(Mathf.Clamp01(v) * 255f);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public float sqrMagnitude => x * x + y * y + z * z;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
    public static Vector3 operator /(Vector3 v, float f) => new(v.x / f, v.y / f, v.z / f);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
}

public struct Bounds
{
    public Vector3 center, size;

    public Bounds(Vector3 center, Vector3 size) => (this.center, this.size) = (center, size);

    public Vector3 min => center - size * 0.5f;
    public Vector3 max => center + size * 0.5f;

    /// Grows the size by amount on each axis.
    public void Expand(float amount) => size += new Vector3(amount, amount, amount);

    public bool Intersects(Bounds other) =>
        min.x <= other.max.x && max.x >= other.min.x && min.y <= other.max.y && max.y >= other.min.y &&
        min.z <= other.max.z && max.z >= other.min.z;
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) =>
        (this.x, this.y, this.width, this.height) = (x, y, width, height);
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public static int Max(int a, int b) => Math.Max(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}
