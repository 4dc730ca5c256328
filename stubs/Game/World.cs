// Stand-in for the game's world: chests, pieces, the player and its HUD, the network view and the
// effects and sounds, which print what plays and where.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Container : MonoBehaviour
{
    public int m_slots = 16;
    public GameObject m_open;
    public GameObject m_closed;
    public EffectList m_openEffects = new EffectList();
    public EffectList m_closeEffects = new EffectList();
    Inventory m_inventory;
    bool m_inUse;

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_slots);
    public bool IsInUse() => m_inUse;
    public void SetInUse(bool inUse) => m_inUse = inUse;
}

public class Piece : MonoBehaviour
{
    static readonly List<Piece> s_allPieces = new List<Piece>();

    void Awake() => s_allPieces.Add(this);
    void OnDestroy() => s_allPieces.Remove(this);

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
            if (Vector3.Distance(p, piece.transform.position) < radius) pieces.Add(piece);
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    readonly Inventory m_inventory = new Inventory(32);

    public Inventory GetInventory() => m_inventory;

    /// <summary>The HUD shows the text.</summary>
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine("message: " + msg);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center }
}

/// <summary>One player's view of the network: everything is valid and owned here.</summary>
public class ZNetView : MonoBehaviour
{
    public bool IsValid() => true;
    public bool IsOwner() => true;
    public void ClaimOwnership() { }
}

public struct ZDOID { }

public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    public void Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale, int variant, ZDOID id)
    {
        foreach (GameObject prefab in m_effectPrefabs) Console.WriteLine("effect " + prefab.name + " at " + basePos);
    }
}

public class ZSFX : MonoBehaviour
{
    public void Play() => Console.WriteLine("sound " + name + " at " + transform.position);
}
