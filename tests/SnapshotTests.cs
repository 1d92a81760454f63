/*
 * Checks the changes shown against snapshots: F8 takes a manual snapshot that holds until
 * Shift+F8, the local player placing or removing a piece while the overlay shows takes an
 * automatic one, small changes are ignored, changes expire, and changed pieces are tinted. Each
 * test sets m_support by hand and reads the next frame's labels, status or MaterialMan values.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace StabilityView.Tests;

public class SnapshotTests
{
    [Fact]
    public void F8TakesAManualSnapshotAndShiftF8ClearsIt()
    {
        using var world = new World();
        var piece = world.Piece(0f, 1f, 0f, 50f);
        world.Frame(KeyCode.F7);
        world.Frame(KeyCode.F8);
        Assert.Contains("Stability snapshot taken (automatic snapshots paused until cleared)", world.Output);
        piece.m_support = 35f;
        // A manual snapshot holds: placing a piece takes no automatic one.
        world.Piece(2f, 1f, 0f, 60f);
        world.Frame();
        // 50 to 35 shows -15 against the manual snapshot, and the piece placed afterwards shows as
        // new.
        Assert.Equal(["35/100\n-15", "60/100\nnew"], world.Labels);
        Assert.EndsWith("changes since manual snapshot (LeftShift+F8 clears)", world.Status);
        world.Frame(KeyCode.LeftShift, KeyCode.F8);
        Assert.Contains("Stability snapshot cleared", world.Output);
        Assert.Single(Regex.Matches(world.Output, "snapshot taken"));
        Assert.Equal(["35/100", "60/100"], world.Labels);
    }

    [Fact]
    public void OnlyTheLocalPlayerTakesAutomaticSnapshotsWhileTheOverlayShows()
    {
        using var world = new World();
        var piece = world.Piece(0f, 1f, 0f, 50f);
        world.Frame(KeyCode.F7);
        // A piece placed by another Player takes no snapshot, so the status has no change note.
        world.Piece(-1.5f, 1f, 0f, 30f, by: new GameObject().AddComponent<Player>());
        world.Frame();
        Assert.Equal("StabilityView: 2 shown", world.Status);
        var placed = world.Piece(2f, 1f, 0f, 40f);
        piece.m_support = 52.5f;
        world.Frame();
        // The snapshot taken on placing came before the first piece rose from 50 to 52.5, hence
        // +2.5; the other player's piece was already in that snapshot.
        Assert.Equal(["52.5/100\n+2.5", "30/100", "40/100\nnew"], world.Labels);
        Assert.EndsWith("· showing changes", world.Status);
        world.Frame(KeyCode.F7);
        // Removed while the overlay is off, so no snapshot is taken and the +2.5 remains.
        world.Player.RemovePiece(placed);
        world.Frame(KeyCode.F7);
        Assert.Equal(["52.5/100\n+2.5", "30/100"], world.Labels);
        // Removing a piece while the overlay shows takes a new snapshot.
        world.Player.RemovePiece(world.Piece(-4f, 1f, 0f, 30f));
        world.Frame();
        Assert.Equal(["52.5/100", "30/100"], world.Labels);
    }

    [Fact]
    public void SmallChangesAreIgnoredAndChangesExpire()
    {
        using var world = new World();
        var small = world.Piece(0f, 1f, 0f, 50f);
        var full = world.Piece(2f, 1f, 0f, 90f);
        (Settings.ChangeDuration.Value, Settings.HideFullySupported.Value) = (10f, true);
        world.Frame(KeyCode.F7);
        world.Frame(KeyCode.F8);
        (small.m_support, full.m_support) = (50.3f, 100f);
        // The 0.3 rise shows no change line; after the 10 s ChangeDuration the +10 expires, and
        // the now-full piece is hidden.
        world.Frame();
        // A changed piece stays labelled at full support.
        Assert.Equal(["50.3/100", "100/100\n+10"], world.Labels);
        Engine.Step(10f);
        world.Frame();
        Assert.Equal(["50.3/100"], world.Labels);
    }

    [Fact]
    public void ChangedPiecesAreTintedUntilUnchangedOrHidden()
    {
        using var world = new World();
        var piece = world.Piece(0f, 1f, 0f, 50f);
        var key = (piece.gameObject, Shader.PropertyToID("_EmissionColor"));
        world.Frame(KeyCode.F7);
        world.Frame(KeyCode.F8);
        piece.m_support = 40f;
        world.Frame();
        // A drop tints the emission with DecreaseColor at 0.4 strength; returning to the snapshot
        // value, or turning the overlay off, removes the tint.
        Assert.Equal(Labels.DecreaseColor * 0.4f, MaterialMan.instance.m_values[key]);
        piece.m_support = 50f;
        world.Frame();
        Assert.False(MaterialMan.instance.m_values.ContainsKey(key));
        piece.m_support = 60f;
        world.Frame();
        Assert.Equal(Labels.IncreaseColor * 0.4f, MaterialMan.instance.m_values[key]);
        world.Frame(KeyCode.F7);
        Assert.False(MaterialMan.instance.m_values.ContainsKey(key));
    }
}
