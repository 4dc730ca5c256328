// Stand-in for the game's inventory panel: the container panel with its Stack All button, the
// player's grid, and the moves a player makes there. Nothing is drawn.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Move }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Button m_stackAllButton;
    public InventoryGrid m_playerGrid;
    public EffectList m_openInventoryEffects = new EffectList();
    public EffectList m_closeInventoryEffects = new EffectList();
    Container m_currentContainer;

    void Awake()
    {
        instance = this;
        m_playerGrid = Part("PlayerGrid", transform, typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        GameObject panel = Part("Container", transform, typeof(RectTransform));
        GameObject button = Part("StackAll", panel.transform, typeof(RectTransform), typeof(Image), typeof(Button));
        button.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
        RectTransform rt = button.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(104f, 28f);
        rt.anchoredPosition = new Vector2(-120f, 40f);
        Part("Text", button.transform, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>().text = "Stack All";
        m_stackAllButton = button.GetComponent<Button>();
        m_openInventoryEffects.m_effectPrefabs = new[] { new GameObject("sfx_gui_inventory_open") };
        m_closeInventoryEffects.m_effectPrefabs = new[] { new GameObject("sfx_gui_inventory_close") };
    }

    static GameObject Part(string name, Transform parent, params System.Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>The player opens the chest: it is shown here, in use, its lid open.</summary>
    public void Show(Container container)
    {
        Hide();
        m_currentContainer = container;
        SetOpen(container, true);
    }

    public void Hide()
    {
        if (m_currentContainer == null) return;
        SetOpen(m_currentContainer, false);
        m_currentContainer = null;
    }

    static void SetOpen(Container container, bool open)
    {
        container.SetInUse(open);
        container.m_open?.SetActive(open);
        container.m_closed?.SetActive(!open);
    }

    public bool IsContainerOpen() => m_currentContainer != null;

    /// <summary>Called every frame while the panel is open; it redraws the chest's grid.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateContainer() { }

    /// <summary>A move click from the player's grid moves the item into the chest shown.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod)
    {
        if (mod == InventoryGrid.Modifier.Move && grid == m_playerGrid && m_currentContainer != null)
            m_currentContainer.GetInventory().MoveItemToThis(Player.m_localPlayer.GetInventory(), item);
    }
}
