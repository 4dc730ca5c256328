/*
 * Checks whole jobs of the plug-in through World: the config file it writes, the Store, Group and
 * Return buttons it adds beside the panel's stack-all button, the move-click that sends items on,
 * and the chest lids it opens and closes. Each test first calls World.Start to reset the player,
 * chests, settings and captured console output. It then acts as a player would and asserts on
 * inventories, setting values and printed lines. Chests sit on the x axis, so the number given to
 * World.Chest is their distance from the player at the origin.
 */
using System.IO;
using RotaDoBau;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    [Fact]
    public void LoadWritesTheTenSettingsToTheConfigFile()
    {
        World.Start();
        // The file lies under the working directory made by World's static constructor and was
        // just rewritten by Start; an empty Skip shows as nothing before the line break.
        string cfg = File.ReadAllText(Path.Combine("BepInEx", "config", "renrivo.ChestRoute.cfg"));
        foreach (string line in new[] { "[General]", "Enabled = true", "Distance = 15", "StacksOnly = true", "Notice = true",
            "Group = true", "SameType = false", "[Groups]", "List = valuables=coins,ruby", "Prefixes = trophy,arrow,mead",
            "Suffixes = seeds,pelt,hide,cone", "[Store]", "Skip = \n", "## Distance, in meters, used to look for chests." })
            Assert.Contains(line, cfg);
    }

    [Fact]
    public void StoreSendsEachItemToTheChestThatMatchesIt()
    {
        Player player = World.Start();
        World.Give("Wood", 20);
        World.Give("Stone", 10);
        World.Give("Resin", 5);
        // With the Wood chest open, Store puts the 20 wood onto its 5, giving 25, and the 10 stone
        // into the Stone chest at 5 m, giving 11; no chest holds resin, so 5 resin stay and the
        // empty chest gets nothing.
        Container open = World.Chest("Wood", 3f, Prefabs.Item("Wood", 5));
        Container stone = World.Chest("Stone", 5f, Prefabs.Item("Stone", 1));
        Container empty = World.Chest("Empty", 4f);
        World.Open(open);
        World.Click("Store");
        Assert.Equal(25, World.Count(open.GetInventory(), "Wood"));
        Assert.Equal(11, World.Count(stone.GetInventory(), "Stone"));
        Assert.Equal(5, World.Count(player.GetInventory(), "Resin"));
        Assert.Single(player.GetInventory().GetAllItems());
        Assert.Empty(empty.GetInventory().GetAllItems());
        Assert.Contains("message: Items stored", World.Output);
    }

    [Fact]
    public void PanelButtonsAreCopiedOnceBesideStackAll()
    {
        World.Start();
        World.Open(World.Chest("Wood", 3f));
        World.Gui.UpdateContainer();
        Transform panel = World.Gui.m_stackAllButton.transform.parent;
        // The panel was updated more than once, yet it holds only stack all and three added
        // buttons.
        Assert.Equal(4, panel.childCount);
        Vector2 stackAll = World.Gui.m_stackAllButton.GetComponent<RectTransform>().anchoredPosition;
        Color[] colors = { new Color(0.35f, 0.62f, 0.38f, 1f), new Color(0.75f, 0.62f, 0.25f, 1f), new Color(0.72f, 0.32f, 0.24f, 1f) };
        string[] labels = { "Stack All", "Store", "Group", "Return" };
        Assert.Equal(labels[0], panel.GetChild(0).GetComponentInChildren<TMP_Text>().text);
        for (int row = 1; row <= 3; row++)
        {
            Transform button = panel.GetChild(row);
            Assert.Equal(labels[row], button.GetComponentInChildren<TMP_Text>().text);
            // Each added button sits 180 right of stack all and 34 lower than the one before:
            // offsets (180, 0), (180, -34), (180, -68).
            Assert.Equal(stackAll + new Vector2(180f, -34f * (row - 1)), button.GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(colors[row - 1], button.GetComponent<Image>().color);
        }
    }

    [Fact]
    public void MoveClickSendsOnWhatTheOpenChestDidNotHoldAndTheLeftoverOfAFullOne()
    {
        Player player = World.Start();
        Container open = World.Chest("Wood", 3f, Prefabs.Item("Wood", 5));
        Container ore = World.Chest("Ore", 5f, Prefabs.Item("CopperOre", 1));
        World.Open(open);
        // The ore chest holds copper, not tin, so the tin reaches it by a rule other than the same
        // name; wood and resin stay in the open chest, and only the tin move prints a message,
        // since the output ends with it.
        World.Move(World.Give("TinOre", 4));
        World.Move(World.Give("Wood", 2));
        World.Move(World.Give("Resin", 3));
        Assert.Equal(4, World.Count(ore.GetInventory(), "TinOre"));
        Assert.Equal(7, World.Count(open.GetInventory(), "Wood"));
        Assert.Equal(3, World.Count(open.GetInventory(), "Resin"));
        Assert.EndsWith(")\nmessage: Sent to another chest\n", World.Output);

        // One slot, already holding a full stack of 50, so the flint must go elsewhere.
        Container full = World.Chest("Small", 2f, 1, Prefabs.Item("Stone", 50));
        World.Open(full);
        World.Move(World.Give("Flint", 6));
        Assert.Equal(6, World.Count(open.GetInventory(), "Flint"));
        Assert.Empty(player.GetInventory().GetAllItems());
        Assert.Contains("message: Chest full, sent to another", World.Output);
    }

    [Fact]
    public void HoldingLShowsTheItemKey()
    {
        World.Start();
        // While L is held, a move-click only reports the item's key in lower case; the exact
        // output shows no move and no other line.
        Input.Held.Add(KeyCode.L);
        World.Move(World.Give("CopperOre", 3));
        Assert.Equal("message: Item: copperore\n", World.Output);
    }

    [Fact]
    public void GroupJoinsTheChestsKeysOrSkipsThemOrStoresThemAgain()
    {
        World.Start();
        World.Click("Group");
        World.Open(World.Chest("Misc", 3f, Prefabs.Item("Resin", 5), Prefabs.Item("Wood", 2)));
        World.Click("Group");
        // The chest's lower-cased keys join the existing wood group, with resin added at its end.
        Assert.Contains(";wood=wood,finewood,corewood,roundlog,yggdrasilwood,resin;", Plugin.Grupos.Value);
        // With Right Control held, Group marks the chest's keys as skipped instead and writes the
        // config file at once.
        Input.Held.Add(KeyCode.RightControl);
        World.Click("Group");
        Assert.Equal("resin,wood", Plugin.Pular.Value);
        Assert.Contains("Skip = resin,wood", File.ReadAllText(Path.Combine("BepInEx", "config", "renrivo.ChestRoute.cfg")));
        Input.Held.Clear();
        // Control is released first so that only Shift is held; Shift empties the skip list.
        Input.Held.Add(KeyCode.LeftShift);
        World.Click("Group");
        Assert.Equal("", Plugin.Pular.Value);
        World.Open(World.Chest("Empty", 4f));
        World.Click("Group");
        Assert.Equal("message: Open a chest first\nmessage: Group wood\nmessage: These items stay out of Store\n" +
            "message: These items can be stored again\nmessage: Empty chest\n", World.Output);
    }

    [Fact]
    public void ReturnBringsBackWhatLeftThenUndoesTheLastSendsButNeverTwice()
    {
        Player player = World.Start();
        ItemDrop.ItemData wood = World.Give("Wood", 30);
        Container open = World.Chest("Wood", 3f, Prefabs.Item("Wood", 5));
        World.Open(open);
        World.Move(wood);
        World.Click("Return");
        // The move put all 30 beside the chest's 5, and Return takes back exactly those 30.
        Assert.Equal(30, World.Count(player.GetInventory(), "Wood"));

        World.Click("Store");
        World.Give("Wood", 30);
        World.Click("Return");
        // The first Return undoes the Store, so 30 come back beside the 30 just given, 60 in all;
        // the second finds nothing, and the chest keeps its own 5.
        World.Click("Return");
        Assert.Equal(60, World.Count(player.GetInventory(), "Wood"));
        Assert.Equal(5, World.Count(open.GetInventory(), "Wood"));

        World.Click("Store");
        World.Open(World.Chest("Other", 4f));
        // After a Store, opening another chest leaves Return nothing to undo, so the 60 wood stay
        // stored.
        World.Click("Return");
        Assert.Equal(0, World.Count(player.GetInventory(), "Wood"));
        Assert.Equal("message: Items brought back\nmessage: Items stored\nmessage: Items brought back\nmessage: Nothing to bring back\n" +
            "message: Items stored\nmessage: Nothing to bring back", World.Messages);
    }

    [Fact]
    public void AChestAnItemEntersOpensItsLidAndClosesIt085sLater()
    {
        World.Start();
        Container ore = World.Chest("Ore", 6f, Prefabs.Item("CopperOre", 1));
        World.Open(World.Chest("Wood", 3f));
        World.Give("CopperOre", 5);
        World.Click("Store");
        World.Give("CopperOre", 5);
        World.Click("Store");
        Assert.True(ore.IsInUse() && ore.m_open.activeSelf && !ore.m_closed.activeSelf);
        Assert.Equal("effect sfx_chest_open at (6.00, 0.60, 0.00)\neffect sfx_chest_open at (0.00, 1.20, 0.00)\n" +
            "message: Items stored\nmessage: Items stored\n", World.Output);
        // 0.8 s is still short of the lid's 0.85 s; the next 0.05 s reaches it, and the lid closes
        // with its close effects.
        Time.Advance(0.8f);
        Assert.True(ore.IsInUse());
        Time.Advance(0.05f);
        Assert.False(ore.IsInUse() || ore.m_open.activeSelf || !ore.m_closed.activeSelf);
        Assert.EndsWith("effect sfx_chest_closed at (6.00, 0.60, 0.00)\neffect sfx_chest_closed at (0.00, 1.20, 0.00)\n", World.Output);
    }
}
