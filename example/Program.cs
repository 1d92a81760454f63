// Does the host's part: loads the plug-in as the loader does, builds a few pieces, presses keys,
// runs frames and prints the messages, the status line, each label and each source line drawn.
using System.Linq;
using UnityEngine;

// The player holds the build tool and is the local player, because by default the overlay shows
// only while building, and only the local player's placements take automatic snapshots.
var player = new GameObject("Player").AddComponent<Player>();
player.m_buildToolEquipped = true;
Player.m_localPlayer = player;
var view = new GameObject("Main Camera");
view.transform.position = new Vector3(0f, 2f, -8f);
// The far wall at z 40 is over 30 m from both this camera and the player at the origin, so it is
// counted as beyond the default radius rather than labelled.
view.AddComponent<GameCamera>().m_camera = view.AddComponent<Camera>();

WearNTear Build(string name, WearNTear.MaterialType material, Vector3 center, Vector3 size, float support)
{
    var piece = new GameObject(name).AddComponent<WearNTear>();
    piece.m_materialType = material;
    piece.m_support = support;
    piece.m_bounds.Add(new Bounds(center, size));
    player.PlacePiece(piece);
    return piece;
}

Build("floor", WearNTear.MaterialType.Stone, new Vector3(0f, 0f, 0f), new Vector3(6f, 0.5f, 6f), 1000f);
// The pillar's 100 is the wood maximum; the beam beside it gets a fifth less (80), and the beam
// end gets a fifth less again (60).
var pillar = Build("pillar", WearNTear.MaterialType.Wood, new Vector3(-2f, 1.25f, 0f), new Vector3(0.5f, 2f, 0.5f), 100f);
var beam = Build("beam", WearNTear.MaterialType.Wood, new Vector3(-0.75f, 2f, 0f), new Vector3(2f, 0.5f, 0.5f), 80f);
Build("far wall", WearNTear.MaterialType.Stone, new Vector3(0f, 1f, 40f), new Vector3(2f, 2f, 0.5f), 1000f);

// The pieces above were placed before the plug-in loads, so none of them takes a snapshot.
new GameObject("BepInEx_Manager").AddComponent<StabilityView.Plugin>();

Frame("F7: overlay on", KeyCode.F7);
// Placed while the overlay shows, so this takes an automatic snapshot, and the beam's rise from 80
// to 82.5 then shows as +2.5.
var end = Build("beam end", WearNTear.MaterialType.Wood, new Vector3(1.25f, 2f, 0f), new Vector3(2f, 0.5f, 0.5f), 60f);
beam.m_support = 82.5f;
Frame("placed a beam end; the game raised the beam's support");
Frame("F8: manual snapshot", KeyCode.F8);
// The manual snapshot from F8 holds, so the pillar's drop from 100 to 85 shows as -15.
player.RemovePiece(end);
pillar.m_support = 85f;
Frame("removed the beam end; the pillar lost support");
Frame("Shift+F8: snapshot cleared", KeyCode.LeftShift, KeyCode.F8);
Frame("F9: source lines off", KeyCode.F9);

static void Frame(string title, params KeyCode[] keys)
{
    System.Console.WriteLine($"--- {title}");
    Input.Press(keys);
    // A quarter second a frame, so the labels are rebuilt each frame.
    Engine.Step(0.25f);
    // Each label prints at its centre (the corner plus half the width and height), with line
    // breaks shown as " | ".
    foreach (var label in GUI.Drawn.Where(l => l.Style.richText))
        System.Console.WriteLine($"label at ({label.Position.x + label.Position.width / 2:0}, " +
                                 $"{label.Position.y + label.Position.height / 2:0}) size " +
                                 $"{label.Style.fontSize}: {label.Text.Replace("\n", " | ")}");
    foreach (var line in GL.Lines)
        System.Console.WriteLine($"line {line.From} -> {line.To} {line.FromColor} fading to alpha {line.ToColor.a}");
}
