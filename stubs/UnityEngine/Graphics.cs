// Stand-in for the Unity engine's camera, immediate-mode GUI and GL drawing: labels and lines are
// recorded for the frame instead of rendered, so the host can read what was drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// A plain perspective camera at transform.position, looking along +z with +y up.
public sealed class Camera : Component
{
    public static Camera current { get; internal set; }
    public float fieldOfView = 60f;

    public Vector3 WorldToViewportPoint(Vector3 position)
    {
        var d = position - transform.position;
        var halfHeight = d.z * System.MathF.Tan(fieldOfView * Mathf.PI / 360f);
        var halfWidth = halfHeight * Screen.width / Screen.height;
        return new Vector3(0.5f + d.x / (2f * halfWidth), 0.5f + d.y / (2f * halfHeight), d.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        var v = WorldToViewportPoint(position);
        return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
    }
}

public enum EventType { Repaint }

public sealed class Event
{
    public static Event current { get; internal set; } = new();
    public EventType type;
}

public enum TextAnchor { MiddleCenter }
public enum FontStyle { Normal, Bold }

public sealed class GUIStyleState
{
    public Color textColor;
}

public sealed class GUIStyle
{
    public TextAnchor alignment;
    public bool richText;
    public int fontSize;
    public FontStyle fontStyle;
    public GUIStyleState normal = new();

    public GUIStyle() { }

    public GUIStyle(GUIStyle other)
    {
        (alignment, richText, fontSize, fontStyle) = (other.alignment, other.richText, other.fontSize, other.fontStyle);
        normal = new GUIStyleState { textColor = other.normal.textColor };
    }
}

public sealed class GUISkin
{
    public GUIStyle label = new();
}

public static class GUI
{
    public static GUISkin skin { get; } = new();

    /// Each label drawn this frame.
    public static readonly List<(Rect Position, string Text, GUIStyle Style)> Drawn = new();

    public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add((position, text, style));
}

public static class GL
{
    public const int LINES = 1;

    public readonly record struct Line(Vector3 From, Color FromColor, Vector3 To, Color ToColor, Material Material);

    /// Each line drawn this frame, with the material whose pass was set.
    public static readonly List<Line> Lines = new();

    internal static Material s_pass;
    private static Color s_color, s_startColor;
    private static Vector3? s_start;

    public static void PushMatrix() { }
    public static void PopMatrix() { }
    public static void Begin(int mode) => s_start = null;
    public static void End() => s_start = null;
    public static void Color(Color color) => s_color = color;

    /// Every second vertex closes a line.
    public static void Vertex(Vector3 v)
    {
        if (s_start is { } start)
        {
            Lines.Add(new Line(start, s_startColor, v, s_color, s_pass));
            s_start = null;
        }
        else
        {
            s_start = v;
            s_startColor = s_color;
        }
    }
}

public sealed class Shader : Object
{
    /// The engine's built-in shaders that can be found by name.
    private static readonly string[] s_builtIn = { "Hidden/Internal-Colored" };
    private static readonly Dictionary<string, int> s_ids = new();

    public static Shader Find(string name) => s_builtIn.Contains(name) ? new Shader { name = name } : null;

    public static int PropertyToID(string name) =>
        s_ids.TryGetValue(name, out var id) ? id : s_ids[name] = s_ids.Count + 1;
}

public sealed class Material : Object
{
    private readonly Dictionary<string, int> m_ints = new();

    public Material(Shader shader) => name = shader.name;

    public void SetInt(string name, int value) => m_ints[name] = value;
    public int GetInt(string name) => m_ints.GetValueOrDefault(name);

    public bool SetPass(int pass)
    {
        GL.s_pass = this;
        return true;
    }
}
