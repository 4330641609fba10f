/*
 * Shows an item's image and the current user's count of it. While enabled it listens for item
 * updates and re-reads the count whenever an update names this item. A button opens a tooltip
 * built from the item's database entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class ItemReadout : MonoBehaviour
{
	public RectTransform ImageTransform { get { return this.m_ItemImage.transform as RectTransform; } }

	private void Awake()
	{
		this.m_TooltipButton.onClick.AddListener(OnTooltipButtonClicked);
	}

	void OnEnable()
	{
		ItemManager.OnItemsUpdate += OnItemsUpdated;
		UpdateItemCountReadout();
		return;
	}

	void OnDisable()
	{
		ItemManager.OnItemsUpdate -= OnItemsUpdated;
		return;
	}

	public void SetItemID(int itemID)
	{
		this.m_ItemID = itemID;
		var GSItem = DB.ItemDB.GetItem(this.m_ItemID);

		if (GSItem != null)
		{
			this.m_ItemImage.SetSprite(GSItem.img);
			UpdateItemCountReadout();
		}

		return;
	}

	private void OnItemsUpdated(Dictionary<int, int> newItems, string source)
	{
		// Updates that don't include this item's ID are ignored, so unrelated changes leave the
		// readout untouched.
		if (newItems.ContainsKey(this.m_ItemID))
		{
			UpdateItemCountReadout();
		}
	}

	private void UpdateItemCountReadout()
	{
		int itemCount = 0;
		int outItemCount = 0;
		// An ID missing from the user's items shows as 0.
		if (BlitzHelper.currentUser.items.TryGetValue(this.m_ItemID, out outItemCount))
		{
			itemCount = outItemCount;
		}
		this.m_ItemCountText.text = itemCount.ToString();

		return;
	}

	private void OnTooltipButtonClicked()
	{
		var item = DB.ItemDB.GetItem(this.m_ItemID);
		if (item == null)
		{
			return;
		}

		var tooltip = new GSTooltip
		{
			localizedHeaderText = item.localizedDisplayName,
			localizedInfoText = item.localizedDisplayDescription,
			image = item.img
		};

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		Tooltip.Get().OpenTooltip(tooltip);

		return;
	}
}
