/*
 * Shows one item definition's ID, names, category and the current user's owned quantity in a dev
 * list with alternating row shades. It refreshes the quantity whenever ItemManager reports an
 * update that touches this item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ServerObjects;

public partial class listItem_DevItem : MonoBehaviour, ScrollBox2ListItem<DevItemScrollBox2DataSource> {
    private static readonly Color LightGrey = new Color(0.47f, 0.47f, 0.47f, 1.0f); // #777777
    private static readonly Color DarkGrey = new Color(0.24f, 0.24f, 0.24f, 1.0f);  // #3E3E3E

    // Lifecycle events
    private void Awake() {
        ItemManager.OnItemsUpdate += OnItemsUpdated;
    }

    private void OnDestroy() {
        // Unsubscribing from the static event stops it from calling into a destroyed row.
        ItemManager.OnItemsUpdate -= OnItemsUpdated;
    }

    // ScrollBox setup function
    public void Setup(DevItemScrollBox2DataSource data) {
        m_Item = data.Item;

        m_IdText.text = m_Item.id;
        m_NameIdText.text = m_Item.name_id;
        m_NameText.text = m_Item.name;
        m_CategoryText.text = ((ItemCategory)m_Item.category).ToString();
        m_BackgroundImage.color = data.Dark ? DarkGrey : LightGrey;

        UpdateQuantityText();
    }

    private void UpdateQuantityText() {
        int qty = 0;
        // TryGetValue sets qty to 0 when the user owns none of this item.
        BlitzHelper.currentUser.items.TryGetValue(m_Item.ID, out qty);
        m_QuantityText.text = qty.ToString();
    }

    // Listen for callback from ItemManager
    private void OnItemsUpdated(Dictionary<int, int> newItems, string source) {
        // m_Item stays null until Setup runs.
        if (m_Item != null && newItems != null && newItems.ContainsKey(m_Item.ID)) {
            UpdateQuantityText();
        }
    }
}
