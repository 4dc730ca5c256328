// Loads the plug-in once per run, as BepInEx does, beside the game's panel, in a new working
// directory; each test then starts a new world: a player at the origin, no chests, the settings
// back at their defaults.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RotaDoBau;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Its state is static and shared by every test, which is why the assembly turns off parallel test
/// runs.
/// </summary>
static class World
{
    public static readonly InventoryGui Gui;
    static readonly StringWriter output = new StringWriter();
    static readonly List<GameObject> made = new List<GameObject>();
    static readonly string groups, prefixes, suffixes;

    /// <summary>
    /// Runs once, on the first use of World. The temporary working directory receives the config
    /// file, the console is captured, and the group, prefix and suffix values read after the
    /// plug-in loads become the defaults that Start restores.
    /// </summary>
    static World()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("chestroute").FullName);
        System.Console.SetOut(output);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        (groups, prefixes, suffixes) = (Plugin.Grupos.Value, Plugin.Prefixos.Value, Plugin.Sufixos.Value);
        Gui.UpdateContainer();
    }

    public static Player Start()
    {
        // One second passes first so that coroutines left by the previous test, such as a lid
        // closing after 0.85 s, finish before the reset.
        Time.Advance(1f);
        Gui.Hide();
        Input.Held.Clear();
        // Destroys and detaches the previous test's player and every chest World made.
        foreach (GameObject go in made) Object.Destroy(go);
        made.Clear();
        (Plugin.Ligado.Value, Plugin.Distancia.Value, Plugin.SoEmpilhavel.Value, Plugin.MesmoTipo.Value) = (true, 15f, true, false);
        (Plugin.Grupos.Value, Plugin.Prefixos.Value, Plugin.Sufixos.Value, Plugin.Pular.Value) = (groups, prefixes, suffixes, "");
        // Saving rewrites the config file with the reset values, which JobTests reads back.
        Plugin.Arquivo.Save();
        Player player = new GameObject("Player").AddComponent<Player>();
        made.Add(player.gameObject);
        Player.m_localPlayer = player;
        // Cleared last, so Output shows only what the test itself does.
        output.GetStringBuilder().Clear();
        return player;
    }

    public static string Output => output.ToString();

    /// <summary>What the HUD showed, a message a line.</summary>
    public static string Messages => string.Join("\n", Output.Split('\n').Where(l => l.StartsWith("message: ")));

    public static Container Chest(string name, float x, params ItemDrop.ItemData[] items) => Chest(name, x, 16, items);

    public static Container Chest(string name, float x, int slots, params ItemDrop.ItemData[] items)
    {
        Container chest = Prefabs.Chest(name, new Vector3(x, 0f, 0f), slots);
        made.Add(chest.gameObject);
        // The result of AddItem is ignored, so an item that does not fit is silently left out.
        foreach (ItemDrop.ItemData item in items) chest.GetInventory().AddItem(item);
        return chest;
    }

    public static ItemDrop.ItemData Give(string prefab, int count, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material, int maxStack = 50)
    {
        ItemDrop.ItemData item = Prefabs.Item(prefab, count, type, maxStack);
        Player.m_localPlayer.GetInventory().AddItem(item);
        return item;
    }

    public static void Open(Container chest)
    {
        Gui.Show(chest);
        Gui.UpdateContainer();
    }

    public static void Click(string label) => Assert.True(EventSystem.Click(Gui.m_stackAllButton.transform.parent, label));

    public static void Move(ItemDrop.ItemData item) => Gui.OnSelectedItem(Gui.m_playerGrid, item, InventoryGrid.Modifier.Move);

    /// <summary>How many of the prefab the inventory holds.</summary>
    public static int Count(Inventory inv, string prefab) =>
        inv.GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);
}
