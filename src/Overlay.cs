/*
 * Shows the support of nearby on-screen pieces as floating labels and, optionally, lines to the
 * pieces they draw support from. Update handles the hotkeys and, every quarter second, runs
 * Refresh, which picks the closest pieces, formats their labels, compares them with the snapshot
 * and tints changed ones. Refresh fills m_entries, which OnGUI draws as text and OnRenderObject
 * uses for lines. Source analysis walks m_entries a few pieces per frame and caches its results in
 * m_sources. Hiding clears all of this and removes every tint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StabilityView;

/// Draws support labels (and optionally source lines) over placed pieces each frame.
internal sealed class Overlay : MonoBehaviour
{
    /// <summary>
    /// Labels are rebuilt at most four times a second; between refreshes they still follow their
    /// pieces because positions are read again at draw time.
    /// </summary>
    private const float RefreshInterval = 0.25f;
    private const float SourceMaxAge = 1f;
    /// <summary>
    /// Caps support analyses per frame so cost stays bounded with many labels; a cached result is
    /// reused for SourceMaxAge seconds.
    /// </summary>
    private const int SourcesPerFrame = 25;

    /// <summary>
    /// One labelled piece: Text is the rich label, Plain the same text without tags for the shadow,
    /// and Color the support colour also used for its source lines.
    /// </summary>
    private sealed class Entry
    {
        public WearNTear Piece = null!;
        public Color Color;
        public string Text = null!;
        public string Plain = null!;
    }

    private readonly List<Entry> m_entries = new();
    private readonly Dictionary<WearNTear, SourceInfo> m_sources = new();
    /// <summary>
    /// Swapped on each apply: m_highlighted holds the objects tinted now, m_nextHighlighted
    /// collects the ones the latest refresh wants tinted.
    /// </summary>
    private HashSet<GameObject> m_highlighted = new();
    private HashSet<GameObject> m_nextHighlighted = new();

    private bool m_enabled;
    private float m_nextRefresh;
    private int m_sourceCursor;
    private int m_hiddenByLimit;
    private int m_hiddenByRadius;

    private GUIStyle m_style = null!;
    private GUIStyle m_shadowStyle = null!;
    private Material? m_lineMaterial;
    private bool m_lineMaterialFailed;

    private ValheimMods.Shared.FrameGuard m_guard = null!;

    private void Awake()
    {
        Instance = this;
        m_guard = new ValheimMods.Shared.FrameGuard(this, "the stability overlay");
    }

    private void OnDisable() => Hide();
    private void OnDestroy() => Hide();

    private void Update()
    {
        try { Tick(); }
        catch (Exception e) { m_guard.Report(e); }
    }

    private void Tick()
    {
        HandleKeys();
        // Keys are read before the visibility check, so the toggle key still works while the
        // overlay is off.
        if (!m_enabled || !CanShow())
        {
            if (IsShowing) Hide();
            return;
        }

        IsShowing = true;
        if (Time.time >= m_nextRefresh)
        {
            // The deadline is set from the current time, so a long pause gives one refresh rather
            // than a burst.
            m_nextRefresh = Time.time + RefreshInterval;
            Refresh();
        }

        if (Settings.ShowSourceLines.Value) AnalyzeSources();
    }

    private static bool CanShow()
    {
        var player = Player.m_localPlayer;
        if (!player || !GameCamera.instance) return false;
        return !Settings.OnlyInBuildMode.Value || player.InPlaceMode();
    }

    private void Hide()
    {
        IsShowing = false;
        m_entries.Clear();
        m_sources.Clear();
        // Emptying the next set before applying resets the tint on every highlighted object.
        m_nextHighlighted.Clear();
        ApplyHighlightChanges();
    }

    private void HandleKeys()
    {
        if (IsTyping()) return;

        if (ValheimMods.Shared.Hotkeys.Pressed(Settings.ToggleOverlay))
        {
            m_enabled = !m_enabled;
            Message(!m_enabled
                ? "Stability overlay off"
                : Settings.OnlyInBuildMode.Value
                    ? "Stability overlay on (shown while building)"
                    : "Stability overlay on");
        }

        if (ValheimMods.Shared.Hotkeys.Pressed(Settings.ToggleSourceLines))
        {
            Settings.ShowSourceLines.Value = !Settings.ShowSourceLines.Value;
            Message(Settings.ShowSourceLines.Value ? "Support source lines on" : "Support source lines off");
        }

        if (ValheimMods.Shared.Hotkeys.Pressed(Settings.ClearSnapshot))
        {
            Snapshot.Clear();
            Message("Stability snapshot cleared");
        }

        if (ValheimMods.Shared.Hotkeys.Pressed(Settings.TakeSnapshot))
        {
            // A manual snapshot sets IsManual, which stops automatic captures before place and
            // remove until ClearSnapshot runs.
            Snapshot.Capture(manual: true);
            Message(Settings.AutoSnapshot.Value
                ? "Stability snapshot taken (automatic snapshots paused until cleared)"
                : "Stability snapshot taken");
        }
    }

    private static bool IsTyping()
    {
        return ValheimMods.Shared.Hotkeys.IsTyping() || InventoryGui.IsVisible();
    }

    private static void Message(string text)
    {
        if (Player.m_localPlayer) Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, text);
    }

    private void Refresh()
    {
        var camera = GameCamera.instance.m_camera;
        if (!camera) return;
        var cameraPosition = camera.transform.position;
        var radius = Settings.Radius.Value;
        // Distances are compared squared to skip a square root per piece; the default radius of 30
        // gives 900.
        var radiusSq = radius * radius;

        var beyondRadius = 0;
        var candidates = new List<KeyValuePair<float, WearNTear>>();
        foreach (var wnt in WearNTear.GetAllInstances())
        {
            if (!wnt || !Stability.UsesSupport(wnt)) continue;
            var position = Stability.CenterOfMass(wnt);
            // Off-screen pieces are dropped before the radius test, so they count neither as shown
            // nor as beyond the radius.
            if (!IsOnScreen(camera, position)) continue;
            var distanceSq = (position - cameraPosition).sqrMagnitude;
            if (distanceSq > radiusSq)
            {
                beyondRadius++;
                continue;
            }

            candidates.Add(new KeyValuePair<float, WearNTear>(distanceSq, wnt));
        }

        // Nearest first, so the MaxPieces cut keeps the closest pieces; with 250 candidates and a
        // limit of 200, 50 count as hidden by the limit.
        candidates.Sort((a, b) => a.Key.CompareTo(b.Key));
        var max = Settings.MaxPieces.Value;
        m_hiddenByLimit = Mathf.Max(0, candidates.Count - max);
        m_hiddenByRadius = beyondRadius;

        var snapshotActive = Snapshot.Active;

        m_entries.Clear();
        m_nextHighlighted.Clear();

        foreach (var pair in candidates.Take(max))
        {
            var wnt = pair.Value;
            var support = Stability.Support(wnt);
            var material = Stability.Material(wnt);

            float delta = 0;
            bool changed = false, isNew = false;
            if (snapshotActive)
            {
                // A change counts only when its size reaches ChangeThreshold: 40 now against 38.5
                // before gives 1.5, which passes the default 0.5. A piece missing from the
                // snapshot is marked new.
                if (Snapshot.TryGet(wnt, out var previous))
                {
                    delta = support - previous;
                    changed = Mathf.Abs(delta) >= Settings.ChangeThreshold.Value;
                }
                else
                {
                    isNew = true;
                }
            }

            // Fully supported pieces are skipped only when nothing changed, so a piece that just
            // reached its maximum still shows its change.
            if (Settings.HideFullySupported.Value && Stability.IsAtMax(support, material) && !changed && !isNew)
                continue;

            // A delta below the threshold is passed as null, so its label gets no change line.
            var (rich, plain) = Labels.Piece(wnt.m_materialType.ToString(), support, material,
                changed ? delta : null, isNew);

            m_entries.Add(new Entry
            {
                Piece = wnt,
                Color = Stability.ColorFor(support, material),
                Text = rich,
                Plain = plain
            });

            if (Settings.HighlightChanges.Value && (changed || isNew))
            {
                var tint = Labels.ChangeColor(delta, isNew);
                // The tint goes into the emission colour at 40% strength, and the object is
                // remembered so ApplyHighlightChanges can undo it.
                MaterialMan.instance.SetValue(wnt.gameObject, s_emissionColorId, tint * 0.4f);
                m_nextHighlighted.Add(wnt.gameObject);
            }
        }

        ApplyHighlightChanges();

        // Drop cached source info for pieces that are gone or off screen.
        var alive = new HashSet<WearNTear>(m_entries.Select(e => e.Piece));
        // Keys are copied to a list first because the dictionary can't change while it is
        // enumerated; destroyed pieces test false and are dropped too.
        foreach (var key in m_sources.Keys.Where(k => !k || !alive.Contains(k)).ToList())
            m_sources.Remove(key);
    }

    private static bool IsOnScreen(Camera camera, Vector3 position)
    {
        var viewport = camera.WorldToViewportPoint(position);
        // z > 0 means in front of the camera; the 5% margin keeps labels for pieces just past the
        // screen edge.
        return viewport.z > 0f && viewport.x >= -0.05f && viewport.x <= 1.05f &&
               viewport.y >= -0.05f && viewport.y <= 1.05f;
    }

    private void ApplyHighlightChanges()
    {
        // Only objects still alive and not wanted again are reset; objects tinted in both rounds
        // keep their tint.
        foreach (var go in m_highlighted)
            if (go && !m_nextHighlighted.Contains(go))
                MaterialMan.instance.ResetValue(go, s_emissionColorId);

        (m_highlighted, m_nextHighlighted) = (m_nextHighlighted, m_highlighted);
        m_nextHighlighted.Clear();
    }

    private void AnalyzeSources()
    {
        if (m_entries.Count == 0) return;
        var steps = Mathf.Min(SourcesPerFrame, m_entries.Count);
        for (var i = 0; i < steps; i++)
        {
            // The cursor advances before use and wraps by the current count, so it stays in range
            // when m_entries shrinks; 60 entries at 25 steps are all visited within three frames.
            m_sourceCursor = (m_sourceCursor + 1) % m_entries.Count;
            var wnt = m_entries[m_sourceCursor].Piece;
            if (!wnt) continue;
            if (m_sources.TryGetValue(wnt, out var cached) && Time.time - cached.AnalyzedAt < SourceMaxAge)
                continue;
            try
            {
                m_sources[wnt] = SupportAnalyzer.Analyze(wnt);
            }
            catch (Exception e)
            {
                // Only the first failure is logged, and a None result is cached so the piece isn't
                // retried until it ages out.
                if (!m_analysisErrorLogged)
                {
                    ValheimMods.Shared.ModInfo.Log.LogWarning($"Support source analysis failed: {e}");
                    m_analysisErrorLogged = true;
                }

                m_sources[wnt] = new SourceInfo { Kind = SourceKind.None, AnalyzedAt = Time.time };
            }
        }
    }
    private bool m_analysisErrorLogged;

    // --- rendering ---------------------------------------------------------

    private void OnGUI()
    {
        try { Draw(); }
        catch (Exception e) { m_guard.Report(e); }
    }

    private void Draw()
    {
        // OnGUI runs for several event types; drawing only on Repaint does the work once a frame.
        if (!IsShowing || Event.current.type != EventType.Repaint) return;
        var camera = GameCamera.instance ? GameCamera.instance.m_camera : null;
        if (!camera) return;

        EnsureStyles();

        if (Settings.ShowStatus.Value) DrawStatus();

        foreach (var entry in m_entries)
        {
            if (!entry.Piece) continue;
            var screen = camera.WorldToScreenPoint(Stability.CenterOfMass(entry.Piece));
            if (screen.z <= 0f) continue;
            // Screen points start at the bottom-left and GUI rects at the top-left, so y is
            // flipped; the 200×40 rect is centred on the piece.
            var y = Screen.height - screen.y - 20f;
            var rect = new Rect(screen.x - 100f, y, 200f, 40f);
            // The dark shadow is drawn first, offset one pixel, so the coloured text sits on top
            // of it.
            GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), entry.Plain, m_shadowStyle);
            GUI.Label(rect, entry.Text, m_style);
        }
    }

    private void DrawStatus()
    {
        var text = Labels.Status(m_entries.Count, m_hiddenByLimit, m_hiddenByRadius, Snapshot.Active,
            Snapshot.IsManual);
        var rect = new Rect(0, 44, Screen.width, 24);
        GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), text, m_shadowStyle);
        GUI.Label(rect, text, m_style);
    }

    private void EnsureStyles()
    {
        var size = Settings.FontSize.Value;
        // Styles are rebuilt only when the font size setting changes; this runs inside OnGUI,
        // where GUI.skin is available.
        if (m_style != null && m_style.fontSize == size) return;
        m_style = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            richText = true,
            fontSize = size,
            fontStyle = FontStyle.Bold
        };
        m_style.normal.textColor = Color.white;
        m_shadowStyle = new GUIStyle(m_style) { richText = false };
        m_shadowStyle.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
    }

    private void OnRenderObject()
    {
        if (!IsShowing || !Settings.ShowSourceLines.Value || m_sources.Count == 0) return;
        var camera = GameCamera.instance ? GameCamera.instance.m_camera : null;
        // OnRenderObject runs for each rendering camera; only the game camera gets lines.
        if (!camera || Camera.current != camera || !EnsureLineMaterial()) return;

        // Always draws lines over all geometry; LessEqual lets nearer geometry hide them.
        m_lineMaterial!.SetInt("_ZTest", Settings.LinesThroughWalls.Value
            ? (int)UnityEngine.Rendering.CompareFunction.Always
            : (int)UnityEngine.Rendering.CompareFunction.LessEqual);
        m_lineMaterial.SetPass(0);

        GL.PushMatrix();
        GL.Begin(GL.LINES);
        foreach (var entry in m_entries)
        {
            var wnt = entry.Piece;
            if (!wnt || !m_sources.TryGetValue(wnt, out var info)) continue;
            var from = Stability.CenterOfMass(wnt);
            if (info.A) Line(from, Stability.CenterOfMass(info.A), entry.Color);
            if (info.B) Line(from, Stability.CenterOfMass(info.B), entry.Color);
        }
        GL.End();
        GL.PopMatrix();
    }

    private static void Line(Vector3 from, Vector3 to, Color color)
    {
        GL.Color(color);
        GL.Vertex(from);
        // The source end fades to 25% alpha, showing which end is the labelled piece.
        GL.Color(new Color(color.r, color.g, color.b, 0.25f));
        GL.Vertex(to);
    }

    private bool EnsureLineMaterial()
    {
        if (m_lineMaterial) return true;
        // A failed shader lookup is remembered, so the warning is logged once and later calls
        // return at once.
        if (m_lineMaterialFailed) return false;
        var shader = Shader.Find("Hidden/Internal-Colored");
        if (!shader)
        {
            ValheimMods.Shared.ModInfo.Log.LogWarning("Line shader not found; support source lines are disabled");
            m_lineMaterialFailed = true;
            return false;
        }
        m_lineMaterial = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        // Alpha blending lets the faded ends show through, culling is off, and ZWrite 0 keeps
        // lines from hiding other geometry.
        m_lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        m_lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        m_lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        m_lineMaterial.SetInt("_ZWrite", 0);
        return true;
    }

    public static Overlay? Instance { get; private set; }
    public bool IsShowing { get; private set; }

    private static readonly int s_emissionColorId = Shader.PropertyToID("_EmissionColor");
}
