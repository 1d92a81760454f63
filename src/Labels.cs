/*
 * Builds the overlay's text: a per-piece label as rich text coloured by support and change, a
 * tag-free copy of it for the drop shadow, and the status line that counts shown and left-out
 * pieces.
 */
using System.Globalization;
using System.Text;
using UnityEngine;

namespace StabilityView;

internal static class Labels
{
    public static readonly Color IncreaseColor = new(0.35f, 1f, 0.4f);
    public static readonly Color DecreaseColor = new(1f, 0.3f, 0.25f);
    public static readonly Color NewColor = new(0.55f, 0.8f, 1f);

    /// <summary>
    /// A piece missing from the snapshot wins over any delta; otherwise a positive delta is green
    /// and a zero or negative one is red.
    /// </summary>
    public static Color ChangeColor(float delta, bool isNew) =>
        isNew ? NewColor : delta > 0f ? IncreaseColor : DecreaseColor;

    /// <summary>Returns a label with rich text (overlay) and the same text without tags (shadow).</summary>
    public static (string Rich, string Plain) Piece(string materialType, float support, MaterialInfo material,
        float? delta, bool isNew)
    {
        var body = new StringBuilder();
        if (Settings.ShowMaterial.Value) body.Append(materialType).Append(' ');
        // "0.#" keeps at most one decimal and drops a trailing zero, so 12.34 gives "12.3" and
        // 40.0 gives "40"; the separator follows the current culture.
        body.Append(support.ToString("0.#", CultureInfo.CurrentCulture));
        if (Settings.ShowMaxSupport.Value)
            body.Append('/').Append(material.Max.ToString("0", CultureInfo.CurrentCulture));
        if (Settings.ShowBreakThreshold.Value)
            body.Append(" (min ").Append(material.Min.ToString("0", CultureInfo.CurrentCulture)).Append(')');

        // A positive delta gets an explicit plus sign (3 gives "+3"); a negative one keeps its own
        // minus, and null without isNew means no second line.
        var change = isNew
            ? "new"
            : delta.HasValue
                ? (delta.Value > 0f ? "+" : "") + delta.Value.ToString("0.#", CultureInfo.CurrentCulture)
                : null;

        var plain = body.ToString();
        var supportColor = Stability.ColorFor(support, material);
        var rich = Colored(plain, supportColor) +
                   (change == null
                       ? ""
                       : "\n" + Colored(change, ChangeColor(delta ?? 0f, isNew)));

        // The plain text carries the same lines as the rich one, so the shadow label lines up
        // under it.
        return (rich, change == null ? plain : plain + "\n" + change);
    }

    public static string Status(int shown, int hiddenByLimit, int hiddenByRadius, bool snapshotActive,
        bool manualSnapshot)
    {
        var sb = new StringBuilder("StabilityView: ").Append(shown).Append(" shown");
        if (hiddenByLimit > 0)
            sb.Append(" · ").Append(hiddenByLimit).Append(" hidden by MaxPieces (")
                .Append(Settings.MaxPieces.Value).Append(')');
        if (hiddenByRadius > 0)
            sb.Append(" · ").Append(hiddenByRadius).Append(" beyond ")
                .Append(Settings.Radius.Value.ToString("0", CultureInfo.CurrentCulture)).Append(" m");
        if (snapshotActive)
            sb.Append(manualSnapshot
                ? $" · changes since manual snapshot ({Settings.ClearSnapshot.Value} clears)"
                : " · showing changes");
        return sb.ToString();
    }

    private static string Colored(string text, Color color) =>
        $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{text}</color>";
}
