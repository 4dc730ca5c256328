using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class JobTests
{
    [Fact]
    public void LoadWritesTheTenSettingsAndPatchesThePanel()
    {
        World.Start();
        string cfg = File.ReadAllText(Path.Combine("BepInEx", "config", "renrivo.ChestRoute.cfg"));
        foreach (string line in new[] { "[General]", "Enabled = true", "Distance = 15", "StacksOnly = true", "Notice = true",
            "Group = true", "SameType = false", "[Groups]", "List = valuables=coins,ruby", "Prefixes = trophy,arrow,mead",
            "Suffixes = seeds,pelt,hide,cone", "[Store]", "Skip = \n", "## Distance, in meters, used to look for chests." })
            Assert.Contains(line, cfg);

        World.Open(World.Chest("Wood", 3f));
        Transform panel = World.Gui.m_stackAllButton.transform.parent;
        Assert.Equal(4, panel.childCount);
        string[] labels = { "Stack All", "Store", "Group", "Return" };
        for (int i = 0; i < 4; i++) Assert.Equal(labels[i], panel.GetChild(i).GetComponentInChildren<TMP_Text>().text);
    }

    [Fact]
    public void StoreSendsEachItemToTheChestThatMatchesIt()
    {
        Player player = World.Start();
        World.Give("Wood", 20);
        World.Give("Stone", 10);
        World.Give("Resin", 5);
        Container open = World.Chest("Wood", 3f, World.Item("Wood", 5));
        Container stone = World.Chest("Stone", 5f, World.Item("Stone", 1));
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
}
