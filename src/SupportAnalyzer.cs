using System.Collections.Generic;
using UnityEngine;

namespace StabilityView;

internal enum SourceKind
{
    None,
    Grounded,
    Single,
    Both
}

/// <summary>
/// Finds the touching piece(s) a piece takes its support from. By the game's rule a piece takes the
/// best offer of a neighbour: the neighbour's support less the piece's Max × loss, where the loss
/// blends from horizontal to vertical with the angle between their centres of mass, capped at Max.
/// </summary>
internal static class SupportAnalyzer
{
    // Colliders this close count as touching.
    private const float TouchMargin = 0.05f;
    // Offers this close count as equal, for a piece held from both ends.
    private const float Tolerance = 0.01f;

    public static SourceInfo Analyze(WearNTear piece)
    {
        var info = new SourceInfo { AnalyzedAt = Time.time };
        var material = Stability.Material(piece);
        var center = Stability.CenterOfMass(piece);
        var offers = new List<(WearNTear Piece, Vector3 Center, float Offer)>();
        WearNTear? best = null;
        var bestCenter = center;
        var bestOffer = 0f;
        foreach (var other in WearNTear.GetAllInstances())
        {
            if (other == piece || !Stability.UsesSupport(other) || !Touches(piece, other)) continue;
            var otherCenter = Stability.CenterOfMass(other);
            var offer = Offer(Stability.Support(other), otherCenter - center, material);
            offers.Add((other, otherCenter, offer));
            if (offer > bestOffer) (best, bestCenter, bestOffer) = (other, otherCenter, offer);
        }

        var support = Stability.Support(piece);
        // At its maximum with no neighbour reaching it, the piece stands on the ground.
        if (Stability.IsAtMax(support, material) && bestOffer < material.Max)
        {
            info.Kind = SourceKind.Grounded;
            info.Value = support;
            return info;
        }

        if (best == null) return info;

        info.A = best;
        info.Value = bestOffer;
        var towardA = bestCenter - center;
        foreach (var (other, otherCenter, offer) in offers)
        {
            if (other == best || Mathf.Abs(offer - bestOffer) > Tolerance) continue;
            if (Vector3.Dot(otherCenter - center, towardA) >= 0f) continue;
            info.B = other;
            break;
        }

        info.Kind = info.B ? SourceKind.Both : SourceKind.Single;
        return info;
    }

    /// <summary>What a neighbour with the given support, offset d from the piece, offers it.</summary>
    private static float Offer(float support, Vector3 d, MaterialInfo material)
    {
        // 0 for a neighbour level beside the piece, 1 for one straight below or above.
        var steepness = Mathf.Atan2(Mathf.Abs(d.y), Mathf.Sqrt(d.x * d.x + d.z * d.z)) / (Mathf.PI / 2f);
        var loss = Mathf.Lerp(material.HorizontalLoss, material.VerticalLoss, steepness);
        return Mathf.Min(material.Max, support - material.Max * loss);
    }

    private static bool Touches(WearNTear a, WearNTear b)
    {
        foreach (var bounds in a.m_bounds)
        {
            var grown = bounds;
            grown.Expand(TouchMargin);
            foreach (var other in b.m_bounds)
                if (grown.Intersects(other)) return true;
        }

        return false;
    }
}
