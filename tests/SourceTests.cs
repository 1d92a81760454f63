/*
 * Checks where support comes from, both through SupportAnalyzer.Analyze and through the lines the
 * overlay draws from each piece's centre of mass to its sources. The worked supports follow the
 * wood rule: a maximum of 100, less a fifth beside the source and an eighth above it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static WearNTear.MaterialType;

namespace StabilityView.Tests;

public class SourceTests
{
    [Fact]
    public void SourceLinesRunFromEachPieceToItsSources()
    {
        using var world = new World();
        var floor = world.Piece(0f, 0f, 0f, 1000f, Stone);
        var pillar = world.Piece(0f, 1f, 0f, 80f);
        world.Frame(KeyCode.F7);
        // The grounded floor gets no line.
        var line = Assert.Single(GL.Lines);
        // The line runs from the pillar to the floor in the pillar's label colour, fading to an
        // alpha of 0.25.
        Assert.Equal((pillar.GetCOM(), floor.GetCOM()), (line.From, line.To));
        Assert.Equal(Stability.ColorFor(80f, Stability.Material(pillar)), line.FromColor);
        Assert.Equal(0.25f, line.ToColor.a);
        // ZTest Always draws lines over walls; with LessEqual, nearer geometry hides them.
        Assert.Equal((int)CompareFunction.Always, line.Material.GetInt("_ZTest"));
        Settings.LinesThroughWalls.Value = false;
        world.Frame();
        Assert.Equal((int)CompareFunction.LessEqual, Assert.Single(GL.Lines).Material.GetInt("_ZTest"));
        world.Frame(KeyCode.F9);
        Assert.Empty(GL.Lines);
        Assert.False(Settings.ShowSourceLines.Value);
        Assert.Contains("Support source lines off", world.Output);
    }

    [Fact]
    public void GroundedBothEndsAndNone()
    {
        using var world = new World();
        var left = world.Piece(0f, 1f, 0f, 100f);
        var beam = world.Piece(1f, 1f, 0f, 80f);
        var right = world.Piece(2f, 1f, 0f, 100f);
        var held = SupportAnalyzer.Analyze(beam);
        // The beam, one metre beside each 100 end, gets 80 (100 less a fifth) from both ends, so
        // both count as sources.
        Assert.Equal((SourceKind.Both, 80f), (held.Kind, held.Value));
        Assert.Equal(2, new[] { held.A, held.B }.Intersect(new[] { left, right }).Count());
        // Offers from the neighbours (60) fall short of the maximum.
        var grounded = SupportAnalyzer.Analyze(left);
        Assert.Equal((SourceKind.Grounded, null, null), (grounded.Kind, grounded.A, grounded.B));
        Assert.Equal(SourceKind.None, SupportAnalyzer.Analyze(world.Piece(10f, 10f, 0f, 20f)).Kind);
    }

    [Fact]
    public void EqualOffersFromOneSideGiveOneSource()
    {
        using var world = new World();
        world.Piece(-0.5f, 0f, 0f, 100f);
        world.Piece(0.5f, 0f, 0f, 100f);
        // Both pieces below offer 87.5 (100 less an eighth), and equal offers from one side give a
        // single source.
        var info = SupportAnalyzer.Analyze(world.Piece(0f, 1f, 0f, 87.5f));
        Assert.Equal((SourceKind.Single, null), (info.Kind, info.B));
    }

    [Fact]
    public void OffersAreCappedAtTheMaximumAndLoseByAngle()
    {
        using var world = new World();
        var iron = world.Piece(0f, -5f, 0f, 1500f, Iron);
        var onIron = SupportAnalyzer.Analyze(world.Piece(0f, -4f, 0f, 100f));
        // The iron piece offers far more than 100, but the wood above it takes no more than its
        // own maximum.
        Assert.Equal((SourceKind.Single, iron, 100f), (onIron.Kind, onIron.A, onIron.Value));

        world.Piece(0f, 0f, 0f, 100f);
        // Wood loses 1/5 of its maximum level beside the source, 1/8 above it, and half-way at 45°.
        Assert.Equal(80f, SupportAnalyzer.Analyze(world.Piece(1f, 0f, 0f, 0f)).Value, 3);
        Assert.Equal(87.5f, SupportAnalyzer.Analyze(world.Piece(0f, 1f, 0f, 0f)).Value, 3);
        Assert.Equal(83.75f, SupportAnalyzer.Analyze(world.Piece(1f, 1f, 0f, 0f)).Value, 3);
    }
}
