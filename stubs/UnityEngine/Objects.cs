// Stand-in for the Unity engine's objects, components, frame loop and input: a plain version of the
// members this plug-in, its example and tests call. Engine.Step does the engine's part of a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private bool m_destroyed;
    public string name = "";
    public HideFlags hideFlags;

    /// A destroyed object tests false, as in Unity.
    public static implicit operator bool(Object o) => o != null && !o.m_destroyed;

    /// Destroys at once rather than at the end of the frame.
    public static void Destroy(Object obj)
    {
        if (!obj) return;
        obj.m_destroyed = true;
        obj.OnDestroyed();
    }

    private protected virtual void OnDestroyed() { }
}

public enum HideFlags { None, HideAndDontSave }

public sealed class GameObject : Object
{
    private readonly List<Component> m_components = new();
    public readonly Transform transform = new();

    public GameObject(string name = "") => this.name = name;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// Runs Awake before returning, as Unity does for an active object.
    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, nonPublic: true);
        component.gameObject = this;
        m_components.Add(component);
        Engine.s_components.Add(component);
        (component as MonoBehaviour)?.Send("Awake");
        return component;
    }

    private protected override void OnDestroyed()
    {
        foreach (var component in m_components) Destroy(component);
    }
}

public sealed class Transform
{
    public Vector3 position;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    private protected override void OnDestroyed()
    {
        Engine.s_components.Remove(this);
        (this as MonoBehaviour)?.Send("OnDestroy");
    }
}

public class MonoBehaviour : Component
{
    private bool m_enabled = true;

    /// Setting it false calls OnDisable; a disabled behaviour gets no more frame calls.
    public bool enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value) return;
            m_enabled = value;
            if (!value) Send("OnDisable");
        }
    }

    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
}

/// The engine's part of a frame, run by the host.
public static class Engine
{
    internal static readonly List<Component> s_components = new();

    /// Advances Time.time, then calls Update, OnGUI with a Repaint event, and OnRenderObject once
    /// for each camera with Camera.current set to it.
    public static void Step(float deltaTime = 1f / 60f)
    {
        Time.time += deltaTime;
        Input.NextFrame();
        SendAll("Update");
        GUI.Drawn.Clear();
        Event.current = new Event { type = EventType.Repaint };
        SendAll("OnGUI");
        GL.Lines.Clear();
        foreach (var camera in s_components.OfType<Camera>().ToList())
        {
            Camera.current = camera;
            SendAll("OnRenderObject");
        }
        Camera.current = null;
    }

    /// Destroys every object and restarts the clock, so the next scene starts empty.
    public static void Reset()
    {
        foreach (var component in s_components.ToList()) Object.Destroy(component.gameObject);
        Time.time = 0f;
        Input.NextFrame();
    }

    private static void SendAll(string message)
    {
        foreach (var behaviour in s_components.OfType<MonoBehaviour>().ToList())
            if (behaviour && behaviour.enabled) behaviour.Send(message);
    }
}

public static class Time
{
    public static float time { get; internal set; }
}

public static class Screen
{
    public static int width { get; } = 1920;
    public static int height { get; } = 1080;
}

public enum KeyCode { None, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, F7, F8, F9 }

public static class Input
{
    private static readonly HashSet<KeyCode> s_pressed = new();
    private static readonly HashSet<KeyCode> s_down = new();

    /// The keys go down at the next frame and are held through it.
    public static void Press(params KeyCode[] keys) => s_pressed.UnionWith(keys);

    public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    public static bool GetKey(KeyCode key) => s_down.Contains(key);

    internal static void NextFrame()
    {
        s_down.Clear();
        s_down.UnionWith(s_pressed);
        s_pressed.Clear();
    }
}
