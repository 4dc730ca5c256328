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
}
