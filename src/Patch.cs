/*
 * Loads the mod and, just before the local player places or removes a piece, records support
 * values so the overlay can show what that change did.
 */
using HarmonyLib;
using UnityEngine;
using ValheimMods.Shared;

namespace StabilityView;

[BepInEx.BepInPlugin("ralletro.StabilityView", "StabilityView", "0.1.1")]
public class Plugin : BepInEx.BaseUnityPlugin
{
    private void Awake()
    {
        Settings.Bind(Config);
        // When patching fails the overlay component is not created.
        if (!SafePatching.PatchAll(new Harmony("ralletro.StabilityView"), Logger)) return;
        gameObject.AddComponent<Overlay>();
        Logger.LogInfo($"{ModInfo.Name} {ModInfo.Version} loaded");
    }
}

/// Take a snapshot automatically just before the player changes a piece, so each change shows its effect.
[HarmonyPatch]
internal static class AutoSnapshotPatches
{
    /// <summary>
    /// A prefix runs before the game method, so the snapshot holds the values from before the
    /// change.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
    private static void BeforePlace(Player __instance) => Capture(__instance);

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Player), nameof(Player.RemovePiece))]
    private static void BeforeRemove(Player __instance) => Capture(__instance);

    private static void Capture(Player player)
    {
        if (player != Player.m_localPlayer || !Settings.AutoSnapshot.Value) return;
        // Automatic captures are skipped while a manual snapshot stands, so it isn't overwritten,
        // and while the overlay is hidden.
        if (Snapshot.IsManual) return;
        if (Overlay.Instance == null || !Overlay.Instance.IsShowing) return;
        Snapshot.Capture(manual: false);
    }
}
