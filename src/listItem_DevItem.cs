/*
 * Shows one scroll list row for an item: its ids, its name, its category and the current user's
 * held quantity. The background grey is chosen by the data source's dark flag. The row subscribes
 * to the static item update event for its whole lifetime. It refreshes the quantity only when an
 * update includes its own item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_DevItem : MonoBehaviour, ScrollBox2ListItem<DevItemScrollBox2DataSource>, ScrollBox2ListItem
{
	[SerializeField]
	private Image m_BackgroundImage;

	[SerializeField]
	private Text m_IdText;

	[SerializeField]
	private Text m_NameIdText;

	[SerializeField]
	private Text m_NameText;

	[SerializeField]
	private Text m_CategoryText;

	[SerializeField]
	private Text m_QuantityText;

	private GSItem m_Item;

	private static readonly Color LightGrey = new Color(0.47f, 0.47f, 0.47f, 1f);

	private static readonly Color DarkGrey = new Color(0.24f, 0.24f, 0.24f, 1f);

	private void Awake()
	{
		ItemManager.OnItemsUpdate += OnItemsUpdated;
	}

	private void OnDestroy()
	{
		// Unsubscribing here stops the static event from calling rows that have been destroyed.
		ItemManager.OnItemsUpdate -= OnItemsUpdated;
	}

	public void Setup(DevItemScrollBox2DataSource data)
	{
		m_Item = data.Item;
		m_IdText.text = m_Item.id;
		m_NameIdText.text = m_Item.name_id;
		m_NameText.text = m_Item.name;
		m_CategoryText.text = ((ItemCategory)m_Item.category).ToString();
		m_BackgroundImage.color = (data.Dark ? DarkGrey : LightGrey);
		UpdateQuantityText();
	}

	private void UpdateQuantityText()
	{
		int value = 0;
		// If the user holds none of the item, TryGetValue leaves the value at 0, so 0 is shown.
		BlitzHelper.currentUser.items.TryGetValue(m_Item.ID, out value);
		m_QuantityText.text = value.ToString();
	}

	private void OnItemsUpdated(Dictionary<int, int> newItems, string source)
	{
		// m_Item is null before the first Setup, so updates that arrive earlier are ignored.
		if (m_Item != null && newItems != null && newItems.ContainsKey(m_Item.ID))
		{
			UpdateQuantityText();
		}
	}
}
