/*
 * Records each support-using piece's value keyed by its network ID for the overlay to compare
 * against; Capture replaces any earlier record, Clear drops it, and Active turns false once
 * ChangeDuration has passed.
 */
using System.Collections.Generic;

namespace StabilityView;

/// Support values recorded at a point in time, so changes can be shown relative to them.
internal static class Snapshot
{
    private static Dictionary<ZDOID, float>? s_values;
    private static float s_takenAt;

    public static bool Active =>
        s_values != null &&
        (Settings.ChangeDuration.Value <= 0f || UnityEngine.Time.time - s_takenAt <= Settings.ChangeDuration.Value);

    public static bool IsManual { get; private set; }

    public static void Capture(bool manual)
    {
        s_values = new Dictionary<ZDOID, float>();
        foreach (var wnt in WearNTear.GetAllInstances())
            if (Stability.UsesSupport(wnt))
                s_values[wnt.m_nview.GetZDO().m_uid] = Stability.Support(wnt);
        s_takenAt = UnityEngine.Time.time;
        IsManual = manual;
    }

    public static void Clear()
    {
        s_values = null;
        IsManual = false;
    }

    public static bool TryGet(WearNTear wnt, out float support)
    {
        support = 0f;
        // Pieces placed after the capture are absent and return false, which the overlay shows as
        // new.
        return s_values != null && s_values.TryGetValue(wnt.m_nview.GetZDO().m_uid, out support);
    }
}
