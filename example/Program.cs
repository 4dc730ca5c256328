// The start: does the hosts' part and no more. It loads the plug-in as BepInEx does, makes the
// game's panel and the player at the origin, then reads a player's moves from standard input, one
// command a line, and prints what the game would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RotaDoBau;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// AddComponent sends Awake at once, so the plug-in has run its Awake before the panel and the
// player exist.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
Player player = new GameObject("Player").AddComponent<Player>();
// Set by hand, so code that asks Player.m_localPlayer for the one who plays gets this object.
Player.m_localPlayer = player;
List<Container> chests = new List<Container>();

Console.WriteLine("commands: chest NAME X Z [SLOTS] | add player|CHEST ITEM COUNT [TYPE] [MAXSTACK] | equip ITEM");
Console.WriteLine("          open NAME | close | move ITEM | click store|group|return | hold KEY... | release | wait SECONDS | show");
string line;
// ReadLine gives null at the end of input, which ends the session; there is no quit command.
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces count as one, so "  open   Wood " yields open and Wood, and a blank line
    // gives no words and is skipped.
    string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0) continue;
    try
    {
        Play(a);
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or OverflowException)
    {
        Console.WriteLine("error: " + e.Message);
    }
    // Runs after every line, failed ones too, whenever a chest is open, as a frame update of the
    // panel would.
    if (gui.IsContainerOpen()) gui.UpdateContainer();
}

void Play(string[] a)
{
    switch (a[0])
    {
        case "chest":
            // Chests stand on the ground plane: "chest Ore 6 -2" puts one at (6, 0, -2) with 16
            // slots, the default when no fifth word is given.
            chests.Add(Prefabs.Chest(a[1], new Vector3(Number(a[2]), 0f, Number(a[3])), a.Length > 4 ? int.Parse(a[4]) : 16));
            break;
        case "add":
            // The word player is checked before any chest lookup, so a chest named player cannot
            // be filled here.
            Inventory inv = a[1] == "player" ? player.GetInventory() : Chest(a[1]).GetInventory();
            // The type is parsed ignoring case and defaults to Material; the max stack defaults to
            // 50.
            var type = a.Length > 4 ? Enum.Parse<ItemDrop.ItemData.ItemType>(a[4], true) : ItemDrop.ItemData.ItemType.Material;
            // Inventory.AddItem is all or nothing, so on this error the inventory is left as it
            // was.
            if (!inv.AddItem(Prefabs.Item(a[2], int.Parse(a[3]), type, a.Length > 5 ? int.Parse(a[5]) : 50)))
                Console.WriteLine("error: no room for " + a[3] + " " + a[2] + " in " + a[1]);
            break;
        // Marks only the first carried stack with that prefab name.
        case "equip": Carried(a[1]).m_equipped = true; break;
        case "open": gui.Show(Chest(a[1])); break;
        case "close": gui.Hide(); break;
        // A move-click on that item in the player's grid, the same call World.Move makes.
        case "move": gui.OnSelectedItem(gui.m_playerGrid, Carried(a[1]), InventoryGrid.Modifier.Move); break;
        case "click":
            // The panel is the stack-all button's parent; Click gives false when no button there
            // has the label.
            if (!EventSystem.Click(gui.m_stackAllButton.transform.parent, a[1]))
                Console.WriteLine("error: no " + a[1] + " button on the panel (open a chest first)");
            break;
        // Keys add up over several hold commands until release clears them all.
        case "hold": foreach (string key in a.Skip(1)) Input.Held.Add(Enum.Parse<KeyCode>(key, true)); break;
        case "release": Input.Held.Clear(); break;
        // Advancing time also resumes every coroutine whose wait is over.
        case "wait": Time.Advance(Number(a[1])); break;
        case "show": Show(); break;
        default: Console.WriteLine("error: unknown command " + a[0]); break;
    }
}

// Invariant culture, so "2.5" reads as two and a half whatever the machine's locale.
float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

// Names match ignoring case; with two chests of one name the first one made wins.
Container Chest(string name) =>
    chests.FirstOrDefault(c => c.name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no chest " + name);

// With several stacks of one prefab this gives the first in inventory order.
ItemDrop.ItemData Carried(string prefab) =>
    player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name.Equals(prefab, StringComparison.OrdinalIgnoreCase))
    ?? throw new ArgumentException("the player carries no " + prefab);

void Show()
{
    Console.WriteLine("player: " + Items(player.GetInventory()));
    foreach (Container c in chests)
        Console.WriteLine("chest " + c.name + " at " + c.transform.position + ": " + Items(c.GetInventory()) +
            " | lid " + (c.m_open.activeSelf ? "open" : "closed") + (c.IsInUse() ? ", in use" : ""));
    // Only active buttons are listed; inactive children are skipped.
    foreach (Button b in gui.m_stackAllButton.transform.parent.GetComponentsInChildren<Button>(false))
        Console.WriteLine("button " + b.GetComponentInChildren<TMP_Text>().text + " at " + b.GetComponent<RectTransform>().anchoredPosition +
            " " + b.GetComponent<Image>().color);
}

// Each stack prints as, for example, "Wood x20 (equipped)"; several stacks of one item print
// separately.
string Items(Inventory inv) => inv.GetAllItems().Count == 0 ? "empty" :
    string.Join(", ", inv.GetAllItems().Select(i => i.m_dropPrefab.name + " x" + i.m_stack + (i.m_equipped ? " (equipped)" : "")));
