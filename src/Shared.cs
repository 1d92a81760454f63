using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ValheimMods.Shared;

/// The plug-in's name and version from its BepInPlugin attribute, and a logger under its name.
internal static class ModInfo
{
    private static readonly BepInPlugin s_plugin = typeof(ModInfo).Assembly.GetTypes()
        .Select(t => t.GetCustomAttribute<BepInPlugin>()).First(a => a != null)!;

    public static string Name => s_plugin.Name;
    public static string Version => s_plugin.Version.ToString();
    public static ManualLogSource Log { get; } = BepInEx.Logging.Logger.CreateLogSource(Name);
}

internal static class SafePatching
{
    /// <summary>
    /// Applies this assembly's patches. When one fails, the error is logged and the patches already
    /// applied are removed, so the game never runs half-patched.
    /// </summary>
    public static bool PatchAll(Harmony harmony, ManualLogSource log)
    {
        try
        {
            harmony.PatchAll(typeof(SafePatching).Assembly);
            return true;
        }
        catch (Exception e)
        {
            log.LogError($"Patching failed; {ModInfo.Name} stays inactive: {e}");
            harmony.UnpatchAll(harmony.Id);
            return false;
        }
    }
}

internal static class Hotkeys
{
    private static readonly KeyCode[] s_modifiers =
    {
        KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt,
        KeyCode.RightAlt
    };

    /// <summary>
    /// The main key went down this frame with exactly the shortcut's modifiers held, so Shift+F8
    /// does not also count as F8.
    /// </summary>
    public static bool Pressed(ConfigEntry<KeyboardShortcut> entry)
    {
        var shortcut = entry.Value;
        var modifiers = shortcut.Modifiers.ToArray();
        return Input.GetKeyDown(shortcut.MainKey) && modifiers.All(Input.GetKey) &&
               !s_modifiers.Any(k => k != shortcut.MainKey && !modifiers.Contains(k) && Input.GetKey(k));
    }

    /// True while the chat or the console takes typed text.
    public static bool IsTyping() => (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible();
}

/// <summary>
/// Stops its owner after the first error of a frame, so a fault is logged once rather than every
/// frame.
/// </summary>
internal sealed class FrameGuard
{
    private readonly MonoBehaviour m_owner;
    private readonly string m_description;

    public FrameGuard(MonoBehaviour owner, string description) => (m_owner, m_description) = (owner, description);

    public void Report(Exception e)
    {
        ModInfo.Log.LogError($"Error in {m_description}; it is stopped: {e}");
        m_owner.enabled = false;
    }
}
