using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plug-in, the engine and the game keep static state, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StabilityView.Tests;

/// <summary>
/// A scene as the host builds it: a local player holding a building tool, a camera at (0, 2, -8)
/// looking along +z, and the plug-in loaded as the loader does. The console output is kept.
/// </summary>
internal sealed class World : IDisposable
{
    private readonly TextWriter m_console = System.Console.Out;
    private readonly StringWriter m_output = new();
    public readonly Player Player;

    public World()
    {
        Engine.Reset();
        System.Console.SetOut(m_output);
        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_buildToolEquipped = true;
        Player.m_localPlayer = Player;
        var view = new GameObject("Main Camera");
        view.transform.position = new Vector3(0f, 2f, -8f);
        view.AddComponent<GameCamera>().m_camera = view.AddComponent<Camera>();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public string Output => m_output.ToString();

    /// <summary>A one-metre cube placed by the given player, the local one by default.</summary>
    public WearNTear Piece(float x, float y, float z, float support,
        WearNTear.MaterialType material = WearNTear.MaterialType.Wood, Player? by = null)
    {
        var piece = new GameObject().AddComponent<WearNTear>();
        piece.m_materialType = material;
        piece.m_support = support;
        piece.m_bounds.Add(new Bounds(new Vector3(x, y, z), new Vector3(1f, 1f, 1f)));
        (by ?? Player).PlacePiece(piece);
        return piece;
    }

    /// <summary>A quarter-second frame, so the overlay rebuilds its labels.</summary>
    public void Frame(params KeyCode[] keys)
    {
        Input.Press(keys);
        Engine.Step(0.25f);
    }

    /// <summary>The shadow (plain) text of each piece label drawn in the last frame.</summary>
    public List<string> Labels => GUI.Drawn.Where(l => !l.Style.richText && !l.Text.StartsWith("StabilityView:"))
        .Select(l => l.Text).ToList();

    public string? Status => GUI.Drawn.Select(l => l.Text).FirstOrDefault(t => t.StartsWith("StabilityView:"));

    public void Dispose()
    {
        Engine.Reset();
        Snapshot.Clear();
        new Harmony("ralletro.StabilityView").UnpatchAll("ralletro.StabilityView");
        (Chat.instance, InventoryGui.s_visible) = (null, false);
        System.Console.SetOut(m_console);
    }
}
