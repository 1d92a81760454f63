// Stand-in for BepInEx's config entries: each holds its value in memory, clamped to its range.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>
    /// Each call gives a new entry kept only in memory, whereas BepInEx writes the value to the
    /// config file and returns the entry already bound to that section and key.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) =>
        new(defaultValue, description);
}

public sealed class ConfigEntry<T>
{
    private readonly ConfigDescription m_description;
    private T m_value;

    internal ConfigEntry(T defaultValue, ConfigDescription description)
    {
        m_description = description;
        Value = defaultValue;
    }

    public T Value
    {
        get => m_value;
        set => m_value = m_description.AcceptableValues == null ? value : (T)m_description.AcceptableValues.Clamp(value);
    }
}

public sealed class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) =>
        AcceptableValues = acceptableValues;

    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    private readonly T m_min, m_max;

    public AcceptableValueRange(T minValue, T maxValue) => (m_min, m_max) = (minValue, maxValue);

    public override object Clamp(object value) =>
        m_min.CompareTo(value) > 0 ? m_min : m_max.CompareTo(value) < 0 ? m_max : value;
}

public readonly struct KeyboardShortcut
{
    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) => (MainKey, Modifiers) = (mainKey, modifiers);

    public KeyCode MainKey { get; }
    public IEnumerable<KeyCode> Modifiers { get; }

    public override string ToString() => string.Join("+", Modifiers.Append(MainKey));
}
