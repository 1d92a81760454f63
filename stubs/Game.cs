// Stand-in for the game's own types that the plug-in calls. The game computes each piece's support;
// here it is the value its caller sets, and a piece's geometry is the colliders' bounds it is given.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// True while a building tool (hammer, hoe, ...) is equipped.
    public bool m_buildToolEquipped;

    public bool InPlaceMode() => m_buildToolEquipped;

    public void Message(MessageHud.MessageType type, string msg) => System.Console.WriteLine($"[{type}] {msg}");

    // Not inlined, so that Harmony's patches on them take effect.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlacePiece(WearNTear piece)
    {
        WearNTear.s_allInstances.Add(piece);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece(WearNTear piece)
    {
        Destroy(piece.gameObject);
        return true;
    }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood }

    internal static readonly List<WearNTear> s_allInstances = new();

    public ZNetView m_nview = new();
    public bool m_noSupportWear = true;
    public MaterialType m_materialType;
    public float m_support;
    public readonly List<Bounds> m_bounds = new();

    /// The pieces placed in the world and not destroyed.
    public static List<WearNTear> GetAllInstances() => s_allInstances;

    public float GetSupport() => m_support;

    /// The mean of the colliders' centres; a piece without colliders has none.
    public Vector3 GetCOM() => m_bounds.Select(b => b.center).Aggregate((a, b) => a + b) / m_bounds.Count;

    /// The losses are fractions of the maximum.
    public void GetMaterialProperties(out float maxSupport, out float minSupport, out float horizontalLoss,
        out float verticalLoss) =>
        (maxSupport, minSupport, horizontalLoss, verticalLoss) = m_materialType switch
        {
            MaterialType.Wood => (100f, 10f, 1f / 5f, 1f / 8f),
            MaterialType.HardWood => (140f, 10f, 1f / 6f, 1f / 10f),
            MaterialType.Stone => (1000f, 100f, 1f, 1f / 8f),
            _ => (1500f, 20f, 1f / 13f, 1f / 13f)
        };

    private void OnDestroy() => s_allInstances.Remove(this);
}

public class ZNetView
{
    private static uint s_lastId;
    private readonly ZDO m_zdo = new() { m_uid = new ZDOID(1, ++s_lastId) };

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    public ZDOID m_uid;
}

public readonly record struct ZDOID(long UserID, uint ID);

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public Camera m_camera;

    private void Awake() => instance = this;
}

public static class InventoryGui
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public class Chat
{
    public static Chat instance;
    public bool m_focused;

    public bool HasFocus() => m_focused;
}

public static class Console
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public class MessageHud
{
    public enum MessageType { TopLeft }
}

public class MaterialMan
{
    public static readonly MaterialMan instance = new();

    /// The property values set on each object, as its renderers would show them.
    public readonly Dictionary<(GameObject, int), Color> m_values = new();

    public void SetValue(GameObject go, int nameID, Color value) => m_values[(go, nameID)] = value;
    public void ResetValue(GameObject go, int nameID) => m_values.Remove((go, nameID));
}
