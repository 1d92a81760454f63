/*
 * Declares the mod's configuration entries and binds them, with defaults, ranges and descriptions,
 * into the sections Keys, Display, Support sources and Changes. The fields stay null until Bind
 * runs, so Bind must come before any code reads them; the plugin calls it first in its Awake.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace StabilityView;

internal static class Settings
{
    public static ConfigEntry<KeyboardShortcut> ToggleOverlay = null!;
    public static ConfigEntry<KeyboardShortcut> ToggleSourceLines = null!;
    public static ConfigEntry<KeyboardShortcut> TakeSnapshot = null!;
    public static ConfigEntry<KeyboardShortcut> ClearSnapshot = null!;
    public static ConfigEntry<bool> OnlyInBuildMode = null!;
    public static ConfigEntry<float> Radius = null!;
    public static ConfigEntry<int> MaxPieces = null!;
    public static ConfigEntry<bool> ShowStatus = null!;
    public static ConfigEntry<int> FontSize = null!;
    public static ConfigEntry<bool> ShowMaterial = null!;
    public static ConfigEntry<bool> ShowMaxSupport = null!;
    public static ConfigEntry<bool> ShowBreakThreshold = null!;
    public static ConfigEntry<bool> HideFullySupported = null!;
    public static ConfigEntry<bool> ShowSourceLines = null!;
    public static ConfigEntry<bool> LinesThroughWalls = null!;
    public static ConfigEntry<bool> AutoSnapshot = null!;
    public static ConfigEntry<bool> HighlightChanges = null!;
    public static ConfigEntry<float> ChangeThreshold = null!;
    public static ConfigEntry<float> ChangeDuration = null!;

    public static void Bind(ConfigFile config)
    {
        ToggleOverlay = config.Bind("Keys", "ToggleOverlay",
            new KeyboardShortcut(KeyCode.F7), "Show or hide the stability overlay.");
        ToggleSourceLines = config.Bind("Keys", "ToggleSourceLines",
            new KeyboardShortcut(KeyCode.F9), "Show or hide the lines to where each piece gets its support.");
        TakeSnapshot = config.Bind("Keys", "TakeSnapshot",
            new KeyboardShortcut(KeyCode.F8),
            "Record current support values; changes are then shown relative to them, and automatic snapshots pause until it's cleared.");
        // Uses the same key as TakeSnapshot plus LeftShift; the overlay checks clearing before
        // taking within a frame.
        ClearSnapshot = config.Bind("Keys", "ClearSnapshot",
            new KeyboardShortcut(KeyCode.F8, KeyCode.LeftShift),
            "Forget the snapshot and stop showing changes (resumes automatic snapshots).");

        // With the default true, the overlay stays hidden outside place mode even when toggled on.
        OnlyInBuildMode = config.Bind("Display", "OnlyInBuildMode", true,
            "Only show the overlay while a building tool (hammer, hoe, ...) is equipped.");
        // Measured from the camera, not the player, to each piece's centre of mass.
        Radius = config.Bind("Display", "Radius", 30f, new ConfigDescription(
            "Show on-screen pieces within this many metres of the camera.",
            new AcceptableValueRange<float>(2f, 150f)));
        // At least 1, so Refresh keeps a piece whenever any candidate exists.
        MaxPieces = config.Bind("Display", "MaxPieces", 200, new ConfigDescription(
            "Show at most this many on-screen pieces (closest to the camera first).",
            new AcceptableValueRange<int>(1, 1000)));
        ShowStatus = config.Bind("Display", "ShowStatus", true,
            "Show a status line with how many pieces are labelled and how many were left out.");
        // The overlay rebuilds its GUI styles when this value changes, so edits apply without a
        // restart.
        FontSize = config.Bind("Display", "FontSize", 13, new ConfigDescription(
            "Label font size.", new AcceptableValueRange<int>(8, 32)));
        ShowMaterial = config.Bind("Display", "ShowMaterial", false,
            "Prefix labels with the piece's material (Wood, Stone, ...).");
        ShowMaxSupport = config.Bind("Display", "ShowMaxSupport", true,
            "Show support as current/max instead of just current.");
        ShowBreakThreshold = config.Bind("Display", "ShowBreakThreshold", false,
            "Show the support value below which the piece collapses.");
        // Pieces marked changed or new stay labelled regardless.
        HideFullySupported = config.Bind("Display", "HideFullySupported", false,
            "Skip labels for pieces at their material's maximum (grounded pieces).");

        // Also flipped in-game by ToggleSourceLines, which writes this entry back.
        ShowSourceLines = config.Bind("Support sources", "ShowSourceLines", true,
            "Draw a line from each piece to the piece(s) it gets its support from.");
        LinesThroughWalls = config.Bind("Support sources", "LinesThroughWalls", true,
            "Draw source lines on top of everything instead of hiding them behind geometry.");

        AutoSnapshot = config.Bind("Changes", "AutoSnapshot", true,
            "Take a snapshot automatically just before you place or remove a piece, so each change shows its effect.");
        HighlightChanges = config.Bind("Changes", "HighlightChanges", true,
            "Tint pieces whose support changed since the snapshot (green = up, red = down).");
        // Compared with the absolute delta; at 0 every piece found in the snapshot counts as
        // changed, even with no difference.
        ChangeThreshold = config.Bind("Changes", "ChangeThreshold", 0.5f, new ConfigDescription(
            "Ignore changes smaller than this.", new AcceptableValueRange<float>(0f, 100f)));
        // At 0 a snapshot stays active until cleared or replaced; otherwise Snapshot.Active turns
        // false this many seconds after capture, though the values are kept.
        ChangeDuration = config.Bind("Changes", "ChangeDuration", 0f, new ConfigDescription(
            "Stop showing changes this many seconds after the snapshot. 0 = until the next snapshot.",
            new AcceptableValueRange<float>(0f, 600f)));
    }
}
