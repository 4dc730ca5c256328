// Stand-in for the game's prefabs and build system, for the hosts: a chest piece as the build
// hammer places it, and items as they drop.
using UnityEngine;

public static class Prefabs
{
    public static Container Chest(string name, Vector3 position, int slots)
    {
        GameObject go = new GameObject(name, typeof(Piece), typeof(ZNetView));
        go.transform.position = position;
        Container chest = go.AddComponent<Container>();
        chest.m_slots = slots;
        chest.m_open = Lid("Open", go, false);
        chest.m_closed = Lid("Closed", go, true);
        chest.m_openEffects.m_effectPrefabs = new[] { new GameObject("sfx_chest_open") };
        chest.m_closeEffects.m_effectPrefabs = new[] { new GameObject("sfx_chest_closed") };
        return chest;
    }

    static GameObject Lid(string name, GameObject chest, bool shown)
    {
        GameObject lid = new GameObject(name);
        lid.transform.SetParent(chest.transform);
        lid.SetActive(shown);
        return lid;
    }

    /// <summary>count of the prefab, named "$item_" and its lowercase name in the game's data.</summary>
    public static ItemDrop.ItemData Item(string prefab, int count, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material, int maxStack = 50)
    {
        ItemDrop.ItemData.SharedData shared = new ItemDrop.ItemData.SharedData { m_name = "$item_" + prefab.ToLowerInvariant(), m_maxStackSize = maxStack, m_itemType = type };
        return new ItemDrop.ItemData { m_shared = shared, m_stack = count, m_dropPrefab = new GameObject(prefab) };
    }
}
