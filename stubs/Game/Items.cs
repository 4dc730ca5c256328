// Stand-in for the game's items and inventories: ItemDrop.ItemData and Inventory, with the members
// the mod calls and the game's rules for stacks and slots.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name;
            public int m_maxStackSize = 1;
            public ItemType m_itemType;
        }

        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Shield, Helmet, Ammo, Trophy, Tool, Misc }
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    readonly int m_slots;

    public Inventory(int slots) { m_slots = slots; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool ContainsItemByName(string name) => m_inventory.Exists(i => i.m_shared.m_name == name);
    public int GetEmptySlots() => m_slots - m_inventory.Count;

    public int FindFreeStackSpace(string name, int worldLevel)
    {
        int free = 0;
        foreach (ItemDrop.ItemData i in m_inventory)
            if (i.m_shared.m_name == name && i.m_worldLevel == worldLevel) free += i.m_shared.m_maxStackSize - i.m_stack;
        return free;
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int free = GetEmptySlots() * item.m_shared.m_maxStackSize;
        foreach (ItemDrop.ItemData i in m_inventory)
            if (Same(i, item)) free += i.m_shared.m_maxStackSize - i.m_stack;
        return free >= stack;
    }

    /// <summary>All or nothing: fills stacks of the same item, then empty slots.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        Fill(item);
        for (; item.m_stack > item.m_shared.m_maxStackSize; item.m_stack -= item.m_shared.m_maxStackSize)
        {
            ItemDrop.ItemData full = item.Clone();
            full.m_stack = item.m_shared.m_maxStackSize;
            m_inventory.Add(full);
        }
        if (item.m_stack > 0) m_inventory.Add(item);
        return true;
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
    }

    /// <summary>As much as fits: into stacks of the same item, then the item itself into an empty
    /// slot. What does not fit stays in from, with a lower stack.</summary>
    public void MoveItemToThis(Inventory from, ItemDrop.ItemData item)
    {
        Fill(item);
        if (item.m_stack > 0 && GetEmptySlots() <= 0) return;
        from.m_inventory.Remove(item);
        if (item.m_stack > 0) m_inventory.Add(item);
    }

    void Fill(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (!Same(stack, item)) continue;
            int n = Math.Min(stack.m_shared.m_maxStackSize - stack.m_stack, item.m_stack);
            stack.m_stack += n;
            item.m_stack -= n;
        }
    }

    static bool Same(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a != b && a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality &&
        a.m_variant == b.m_variant && a.m_worldLevel == b.m_worldLevel;
}
