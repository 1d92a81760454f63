/*
 * Runs the plug-in inside a World and checks it from outside: each test presses keys through
 * World.Frame, then reads the log, the drawn labels, the status line or Harmony's patch records.
 * Together the tests cover loading, a failed patch, when F7 may toggle the overlay, which pieces
 * are labelled and how, the status counts, and a fault inside a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace StabilityView.Tests;

public class OverlayTests
{
    [Fact]
    public void LoadingBindsSettingsAppliesPatchesAndAddsTheOverlay()
    {
        using var world = new World();
        Assert.Contains("[Info   :StabilityView] StabilityView 0.1.1 loaded", world.Output);
        // The radius defaults to 30 m, and a setting of 500 is clamped to 150, the top of its
        // range.
        Assert.Equal(30f, Settings.Radius.Value);
        Settings.Radius.Value = 500f;
        Assert.Equal(150f, Settings.Radius.Value);
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(Player.RemovePiece)));
        Assert.Equal("ralletro.StabilityView", Assert.Single(patches.Prefixes).owner);
        world.Frame(KeyCode.F7);
        Assert.Contains("Stability overlay on (shown while building)", world.Output);
    }

    private static bool s_blockPatching;

    /// <summary>
    /// Harmony rebuilds a method from all of its patches whenever a new one is added, so once
    /// s_blockPatching is set, the plug-in's own patch of RemovePiece fails inside this transpiler.
    /// </summary>
    private static IEnumerable<CodeInstruction> Blocking(IEnumerable<CodeInstruction> code) =>
        s_blockPatching ? throw new InvalidOperationException("blocked") : code;

    [Fact]
    public void APatchingFailureLeavesTheModInactive()
    {
        var blocker = new Harmony("tests.blocker");
        var removePiece = AccessTools.Method(typeof(Player), nameof(Player.RemovePiece));
        blocker.Patch(removePiece, transpiler: new HarmonyMethod(typeof(OverlayTests), nameof(Blocking)));
        // Set only after the blocker's own patch is in, so that only the plug-in's later patching
        // throws.
        s_blockPatching = true;
        try
        {
            using var world = new World();
            world.Frame(KeyCode.F7);
            Assert.Contains("Patching failed; StabilityView stays inactive", world.Output);
            Assert.DoesNotContain("overlay on", world.Output);
            // The patch applied before the failure is removed again.
            var placed = Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(Player.PlacePiece)));
            // GetPatchInfo gives null for a method with no patches, hence the empty fallback.
            Assert.DoesNotContain(placed?.Prefixes ?? [], p => p.owner == "ralletro.StabilityView");
        }
        finally
        {
            // Reset in finally so that later tests can patch RemovePiece again.
            s_blockPatching = false;
            blocker.UnpatchAll("tests.blocker");
        }
    }

    [Fact]
    public void F7TogglesTheOverlayWhileBuildingAndNotWhileTyping()
    {
        using var world = new World();
        world.Piece(0f, 1f, 0f, 50f);
        Chat.instance = new Chat { m_focused = true };
        // F7 is ignored while chat has focus and then while the inventory is shown; only the third
        // press turns the overlay on.
        world.Frame(KeyCode.F7);
        (Chat.instance, InventoryGui.s_visible) = (null, true);
        world.Frame(KeyCode.F7);
        Assert.Empty(world.Labels);
        InventoryGui.s_visible = false;
        world.Frame(KeyCode.F7);
        Assert.Single(world.Labels);
        world.Player.m_buildToolEquipped = false;
        world.Frame();
        Assert.Empty(world.Labels);
        Settings.OnlyInBuildMode.Value = false;
        world.Frame();
        Assert.Single(world.Labels);
        world.Frame(KeyCode.F7);
        Assert.Empty(world.Labels);
        Assert.Contains("Stability overlay off", world.Output);
    }

    [Fact]
    public void LabelsShowOnScreenPiecesWithinRadiusNearestFirst()
    {
        using var world = new World();
        var near = world.Piece(0f, 1f, 0f, 52.34f);
        world.Piece(2f, 1f, 5f, 100f);
        // Of the four pieces, only the two near the origin are labelled: the one at z 40 lies
        // beyond the 30 m radius, and the one at z -20 is left out as well.
        world.Piece(0f, 1f, 40f, 60f);
        world.Piece(0f, 1f, -20f, 60f);
        Settings.FontSize.Value = 20;
        world.Frame(KeyCode.F7);
        Assert.Equal(["52.3/100", "100/100"], world.Labels);
        var color = ColorUtility.ToHtmlStringRGB(Stability.ColorFor(52.34f, Stability.Material(near)));
        var label = GUI.Drawn.Single(l => l.Text == $"<color=#{color}>52.3/100</color>");
        var shadow = GUI.Drawn.Single(l => l.Text == "52.3/100");
        // Each label is drawn twice: a plain shadow one pixel right and down, then the coloured
        // rich-text copy.
        Assert.Equal((label.Position.x + 1f, label.Position.y + 1f), (shadow.Position.x, shadow.Position.y));
        Assert.Equal(20, label.Style.fontSize);

        (Settings.ShowMaterial.Value, Settings.ShowMaxSupport.Value) = (true, false);
        (Settings.ShowBreakThreshold.Value, Settings.HideFullySupported.Value) = (true, true);
        world.Frame();
        // HideFullySupported drops the 100/100 piece, and the text becomes the material, the
        // support and the material's minimum.
        Assert.Equal(["Wood 52.3 (min 10)"], world.Labels);
        Settings.MaxPieces.Value = 1;
        Settings.HideFullySupported.Value = false;
        world.Frame();
        Assert.Equal(["Wood 52.3 (min 10)"], world.Labels);
    }

    [Fact]
    public void TheStatusLineCountsShownAndHiddenPieces()
    {
        using var world = new World();
        world.Piece(0f, 1f, 0f, 50f);
        world.Piece(2f, 1f, 0f, 50f);
        world.Piece(0f, 1f, 40f, 50f);
        Settings.MaxPieces.Value = 1;
        world.Frame(KeyCode.F7);
        // One piece is shown, one is held back by MaxPieces, and the one at z 40 is counted as
        // beyond 30 m.
        Assert.Equal("StabilityView: 1 shown · 1 hidden by MaxPieces (1) · 1 beyond 30 m", world.Status);
        Settings.ShowStatus.Value = false;
        world.Frame();
        Assert.Null(world.Status);
    }

    [Fact]
    public void AFaultInAFrameIsLoggedOnceAndStopsTheOverlay()
    {
        using var world = new World();
        world.Piece(0f, 1f, 0f, 50f);
        // A piece without colliders has no centre of mass.
        world.Player.PlacePiece(new GameObject().AddComponent<WearNTear>());
        world.Frame(KeyCode.F7);
        world.Frame();
        // Pressing F7 again after the fault adds no second error and draws nothing.
        world.Frame(KeyCode.F7);
        Assert.Single(Regex.Matches(world.Output, "Error in the stability overlay"));
        Assert.Empty(GUI.Drawn);
    }
}
