/*
 * Shows one dice event item in the UI. Setup looks up the item by its ID, sets its sprite and a
 * label of the rounded multiplier and resource name. A click on a child button opens a tooltip
 * built from that item, so Setup must run before any click.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class EventProgressionDiceEventItem : MonoBehaviour
{
	[SerializeField]
	private SpriteSwapper m_ItemImage;
	[SerializeField]
	private Text m_DescriptionText;

	private Button m_Button;

	private GSDiceEventItem m_DiceEventItem;
	private string m_LocalizedResourceName;
	private GSItem m_Item;

	#region Unity Functions
	void Awake()
	{
		m_Button = GetComponentInChildren<Button>();
		// Without a child button the entry just shows its data and ignores clicks.
		if (m_Button != null)
		{
			m_Button.onClick.AddListener(OnButtonClicked);
		}
	}
	#endregion

	public void Setup(GSDiceEventItem diceEventItem, string localizedResourceName)
	{
		m_DiceEventItem = diceEventItem;
		m_LocalizedResourceName = localizedResourceName;
		m_Item = DB.ItemDB.GetItem(diceEventItem.itemID);

		m_ItemImage.SetSprite(m_Item.img, false);

		// A multiplier of 1.6 rounds to 2, giving "2x " followed by the resource name.
		int roundedMultiplier = Mathf.RoundToInt(diceEventItem.xpMultiplier);
		m_DescriptionText.text = string.Format("{0}x {1}", roundedMultiplier, m_LocalizedResourceName);
	}

	void OnButtonClicked()
	{
		var info = new GSTooltip
		{
			localizedHeaderText = m_Item.localizedDisplayName,
			localizedInfoText = m_Item.localizedDisplayDescription,
			image = m_Item.img
		};

		Tooltip.Get().OpenTooltip(info);
	}
}
