/*
 * Checks the rules that pick a chest for each item: the same item before a group before a type,
 * the nearest first and only within the distance setting, and the longest prefix or suffix. Other
 * tests cover chests that must be passed over, what Store leaves with the player, the Enabled
 * switch, how Group merges and names groups, and the sounds of a chest without effects. Settings
 * are changed through the plug-in's config entries, which World.Start resets before each test.
 */
using RotaDoBau;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData.ItemType;

public class RuleTests
{
    [Fact]
    public void StoreMatchesSameItemThenGroupThenTypeNearestFirstWithinDistance()
    {
        Player player = World.Start();
        Container group = World.Chest("Tin", 2f, Prefabs.Item("TinOre", 1));
        Container near = World.Chest("Copper6", 6f, Prefabs.Item("CopperOre", 1));
        Container far = World.Chest("Copper9", 9f, Prefabs.Item("CopperOre", 1));
        Container stone = World.Chest("Stone", 7f, Prefabs.Item("Stone", 1));
        Container food = World.Chest("Food", 4f, Prefabs.Item("Jerky", 1, Consumable));
        // The player stands at the origin, so these are distances in meters; the resin chest at 16
        // lies beyond the default 15.
        Container resin = World.Chest("Resin", 16f, Prefabs.Item("Resin", 1));
        World.Give("CopperOre", 10);
        World.Give("Flint", 10);
        World.Give("Bread", 2, Consumable);
        World.Give("Resin", 3);
        World.Open(World.Chest("Open", 1f));
        // Copper goes to the copper chest at 6 m, not the tin chest at 2 m, so the same item beats
        // a nearer group match; flint, which no chest holds, joins the stone, and bread and resin
        // stay.
        World.Click("Store");
        Assert.Equal(11, World.Count(near.GetInventory(), "CopperOre"));
        Assert.Equal(10, World.Count(stone.GetInventory(), "Flint"));
        Assert.Equal(new[] { "Bread", "Resin" }, player.GetInventory().GetAllItems().ConvertAll(i => i.m_dropPrefab.name));

        (Plugin.MesmoTipo.Value, Plugin.Distancia.Value) = (true, 20f);
        World.Click("Store");
        Assert.Equal(2, World.Count(food.GetInventory(), "Bread"));
        Assert.Equal(4, World.Count(resin.GetInventory(), "Resin"));
        Assert.Single(group.GetInventory().GetAllItems());
        Assert.Single(far.GetInventory().GetAllItems());
    }

    [Fact]
    public void ChestsOnACartInUseElsewhereOrFullArePassedOver()
    {
        Player player = World.Start();
        World.Chest("Cart", 2f, Prefabs.Item("Wood", 1));
        World.Chest("Busy", 3f, Prefabs.Item("Wood", 1)).SetInUse(true);
        World.Chest("Full", 4f, 1, Prefabs.Item("Wood", 50));
        Container target = World.Chest("Storage", 9f, Prefabs.Item("Wood", 1));
        World.Give("Wood", 10);
        World.Click("Store");
        // Three nearer chests hold wood, yet all ten go to the one 9 m away.
        Assert.Equal(11, World.Count(target.GetInventory(), "Wood"));
        Assert.Empty(player.GetInventory().GetAllItems());
    }

    [Fact]
    public void StoreLeavesEquippedItemsNonStackingOnesWithStacksOnlyAndSkippedOnes()
    {
        Player player = World.Start();
        Container chest = World.Chest("Gear", 3f, Prefabs.Item("Sword", 1, OneHandedWeapon, 1), Prefabs.Item("ArrowFlint", 1), Prefabs.Item("Stone", 1));
        World.Give("Sword", 1, OneHandedWeapon, 1);
        World.Give("ArrowFlint", 20).m_equipped = true;
        World.Give("Stone", 5);
        Plugin.Pular.Value = "Stone";
        World.Click("Store");
        // The sword's max stack is 1, so StacksOnly keeps it; the arrows are equipped, and stone
        // is skipped.
        Assert.Equal(3, player.GetInventory().GetAllItems().Count);

        (Plugin.SoEmpilhavel.Value, Plugin.Pular.Value) = (false, "");
        World.Click("Store");
        Assert.Equal(new[] { "ArrowFlint" }, player.GetInventory().GetAllItems().ConvertAll(i => i.m_dropPrefab.name));
        // With StacksOnly off the sword joins the chest's sword as a second stack of one, while
        // the equipped arrows still stay.
        Assert.Equal(2, World.Count(chest.GetInventory(), "Sword"));
    }

    [Fact]
    public void EnabledOffLeavesStoreAndMoveClicksToTheGame()
    {
        Player player = World.Start();
        Plugin.Ligado.Value = false;
        Container open = World.Chest("Open", 3f);
        Container wood = World.Chest("Wood", 4f, Prefabs.Item("Wood", 1));
        World.Give("Wood", 5);
        World.Click("Store");
        Assert.Equal(5, World.Count(player.GetInventory(), "Wood"));
        World.Open(open);
        World.Move(player.GetInventory().GetAllItems()[0]);
        // With Enabled off the move is the game's own: the wood goes into the open chest, not to
        // the wood chest.
        Assert.Equal(5, World.Count(open.GetInventory(), "Wood"));
        Assert.Equal(1, World.Count(wood.GetInventory(), "Wood"));
    }

    [Fact]
    public void GroupMergesTheGroupsItFindsIntoTheLargestOrNamesANewOne()
    {
        World.Start();
        Plugin.Grupos.Value = "a=x;bb=y,z;c=q";
        World.Open(World.Chest("Mixed", 3f, Prefabs.Item("X", 1), Prefabs.Item("Y", 1), Prefabs.Item("W", 1)));
        World.Click("Group");
        // X is in a and Y in bb, so both merge into bb, the larger with two keys; a disappears,
        // and the unmatched W is added.
        Assert.Equal("bb=y,z,x,w;c=q", Plugin.Grupos.Value);
        World.Open(World.Chest("New", 4f, Prefabs.Item("N", 1)));
        World.Click("Group");
        // N matches no group, so a new one is made, here named group3.
        Assert.Equal("bb=y,z,x,w;c=q;group3=n", Plugin.Grupos.Value);
        Assert.EndsWith("message: Group bb\nmessage: Group group3\n", World.Output);
        // After a merge leaves two groups, "group3" is taken, so the next new group is "group4".
        World.Open(World.Chest("Both", 5f, Prefabs.Item("Q", 1), Prefabs.Item("Y", 1)));
        World.Click("Group");
        World.Open(World.Chest("Other", 6f, Prefabs.Item("M", 1)));
        World.Click("Group");
        Assert.Equal("bb=y,z,x,w,q;group3=n;group4=m", Plugin.Grupos.Value);
    }

    [Fact]
    public void TheLongestPrefixOrSuffixCounts()
    {
        Player player = World.Start();
        (Plugin.Prefixos.Value, Plugin.Sufixos.Value) = ("mead,meadbase", "trollhide,hide");
        World.Chest("Mead", 2f, Prefabs.Item("MeadTasty", 1));
        Container meadbase = World.Chest("Meadbase", 5f, Prefabs.Item("MeadbaseHealth", 1));
        World.Chest("Hide", 3f, Prefabs.Item("LoxHide", 1));
        Container trollhide = World.Chest("Trollhide", 6f, Prefabs.Item("BigTrollHide", 1));
        World.Give("MeadbaseStamina", 2);
        World.Give("TrollHide", 4);
        // MeadbaseStamina starts with both mead and meadbase, and the longer wins, sending it 5 m
        // away past the mead chest at 2 m; TrollHide likewise goes to the trollhide chest at 6 m,
        // not the hide chest at 3 m.
        World.Click("Store");
        Assert.Equal(2, World.Count(meadbase.GetInventory(), "MeadbaseStamina"));
        Assert.Equal(4, World.Count(trollhide.GetInventory(), "TrollHide"));
        Assert.Empty(player.GetInventory().GetAllItems());
    }

    [Fact]
    public void AChestWithoutEffectsPlaysTwoOfItsSoundsAndThePanelsEffect()
    {
        World.Start();
        Container chest = World.Chest("Quiet", 3f, Prefabs.Item("Wood", 1));
        chest.m_openEffects.m_effectPrefabs = new GameObject[0];
        foreach (string sound in new[] { "creak", "thud", "clink" })
            new GameObject(sound, typeof(ZSFX)).transform.SetParent(chest.transform);
        World.Give("Wood", 5);
        World.Click("Store");
        // Only two of the three sounds play, and they print at the origin, not at the chest's 3 m,
        // because here a child's position does not follow its parent.
        Assert.Equal("effect sfx_gui_inventory_open at (0.00, 1.20, 0.00)\nsound creak at (0.00, 0.00, 0.00)\n" +
            "sound thud at (0.00, 0.00, 0.00)\nmessage: Items stored\n", World.Output);
    }
}
