/*
 * Shows one dice-event reward row: Setup looks the item up by ID, fills its sprite and a
 * multiplier-and-resource label, and a click on the child button opens a tooltip built from that
 * item. Setup has to run before any click, because the tooltip reads m_Item.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class EventProgressionDiceEventItem : MonoBehaviour
{
	private void Awake()
	{
		m_Button = GetComponentInChildren<Button>();

		if (m_Button != null)
		{
			m_Button.onClick.AddListener(OnButtonClicked);
		}
	}

	public void Setup(GSDiceEventItem diceEventItem, string localizedResourceName)
	{
		m_DiceEventItem = diceEventItem;
		m_LocalizedResourceName = localizedResourceName;
		m_Item = DB.ItemDB.GetItem(diceEventItem.itemID);

		m_ItemImage.SetSprite(m_Item.img);

		// The multiplier is rounded to a whole number, so 2.6 shows as "3x".
		int roundedMultiplier = Mathf.RoundToInt(diceEventItem.xpMultiplier);
		m_DescriptionText.text = string.Format("{0}x {1}", roundedMultiplier, m_LocalizedResourceName);
	}

	private void OnButtonClicked()
	{
		GSTooltip tooltip = new GSTooltip
		{
			localizedHeaderText = m_Item.localizedDisplayName,
			localizedInfoText = m_Item.localizedDisplayDescription,
			image = m_Item.img
		};

		Tooltip.Get().OpenTooltip(tooltip);
	}
}
