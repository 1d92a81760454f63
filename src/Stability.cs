using UnityEngine;

namespace StabilityView;

/// <summary>
/// Reads a piece's support value and its material's support properties.
/// </summary>
internal static class Stability
{
    /// <summary>Colour for a piece at its material's maximum support.</summary>
    public static readonly Color MaxColor = new(0.6f, 0.8f, 1f);

    /// <summary>
    /// The view must be valid because snapshots read its ZDO id.
    /// </summary>
    public static bool UsesSupport(WearNTear wnt) =>
        wnt.m_noSupportWear && wnt.m_nview != null && wnt.m_nview.IsValid();

    public static float Support(WearNTear wnt) => wnt.GetSupport();

    public static MaterialInfo Material(WearNTear wnt)
    {
        wnt.GetMaterialProperties(out var max, out var min, out var horizontalLoss, out var verticalLoss);
        return new MaterialInfo
        {
            Max = max,
            Min = min,
            HorizontalLoss = horizontalLoss,
            VerticalLoss = verticalLoss
        };
    }

    public static Vector3 CenterOfMass(WearNTear wnt) => wnt.GetCOM();

    /// <summary>
    /// E.g. min 5, max 100 and support 52.5 give 0.5. When max is not above min the result is 1.
    /// </summary>
    public static float Ratio(float support, MaterialInfo material) =>
        material.Max <= material.Min
            ? 1f
            : Mathf.Clamp01((support - material.Min) / (material.Max - material.Min));

    public static bool IsAtMax(float support, MaterialInfo material) => support >= material.Max;

    /// <summary>At the maximum returns <see cref="MaxColor"/>; otherwise fades from red through yellow to green.</summary>
    public static Color ColorFor(float support, MaterialInfo material)
    {
        // Checked before the fade, so full support shows MaxColor rather than green.
        if (IsAtMax(support, material)) return MaxColor;
        var ratio = Ratio(support, material);
        // Ratio 0.25 lies halfway from red to yellow, and 0.75 halfway from yellow to green.
        return ratio < 0.5f
            ? Color.Lerp(new Color(1f, 0.25f, 0.2f), new Color(1f, 0.9f, 0.2f), ratio * 2f)
            : Color.Lerp(new Color(1f, 0.9f, 0.2f), new Color(0.3f, 1f, 0.35f), (ratio - 0.5f) * 2f);
    }
}
