// Stand-in for the BepInEx loader's plug-in base: the loader adds the plug-in class as a component,
// whose Config and Logger come from its BepInPlugin attribute.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version) => (Name, Version) = (name, new Version(version));

    public string Name { get; }
    public Version Version { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = BepInEx.Logging.Logger.CreateLogSource(info.Name);
    }

    /// Kept in memory: the host has no config folder.
    protected ConfigFile Config { get; } = new();
    protected ManualLogSource Logger { get; }
}
