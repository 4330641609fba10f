/*
 * Displays one reward slot of a gacha box and tracks how many times it has been pulled. Initialize
 * picks the item to show, expanding the box entry to its inner content when it has exactly one. It
 * then lays out an item, hero-piece or hero-card view by category. Pulled, Reset and
 * SetCountPulled update the count, grey the slot once it reaches the maximum and refresh the rare
 * or remaining-pulls banner. Clear drops the entry and click handlers without changing the
 * visuals.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class listItem_GachaBoxReward : MonoBehaviour
{
	public void Initialize(GSGachaList gachaListItem, int collectedCount, int collectedMax)
	{
		gameObject.SetActive(true);

		// The entry and maximum must be set before SetCountPulled, which reads both to choose the
		// expended state and the banners.
		m_GachaListItem = gachaListItem;
		m_MaxPulls = collectedMax;
		SetCountPulled(collectedCount);

		// Handlers are removed first because the hero setup methods add a listener, and a reused
		// slot would otherwise keep the older ones.
		m_HeroButton.onClick.RemoveAllListeners();

		List<DB.CraftingDB.QuantityChanceItem> qcList = DB.CraftingDB.FlattenItemQC(gachaListItem.ItemID);
		var item = DB.ItemDB.GetItem(gachaListItem.ItemID);
		int quantity = 1;
		// When flattening yields exactly one entry, the slot shows that inner item and its minimum
		// quantity. Otherwise it shows the box item itself with quantity 1.
		if (qcList.Count == 1)
		{
			item = qcList[0].item;
			quantity = qcList[0].minQuantity;
		}


		switch ((ItemCategory)item.category)
		{
			case ItemCategory.UnitPiece:
				GSCharacter staticCharacter = GSCharacter.ByTokenID(item.ID);

				if (staticCharacter == null)
				{
					Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit piece type item \"" + item.name +
					               "\" with id \"" + item.ID + "\".");
				}
					else
				{
					InitializedHeroPiece(staticCharacter, quantity, gachaListItem.multiplier);
				}
				break;

			case ItemCategory.GiveCurrency:
				InitializeItem(item, DB.ItemDB.CurrencySpritePath(item.ID), DB.ItemDB.CurrencyAmount(item.ID), gachaListItem.multiplier);
				break;

			case ItemCategory.Unit:
				List<GSItemAttributes> itemAttributes = DB.ItemDB.GetItemAttributes(item.ID);
				// The character's class ID comes from the first attribute's val1. With no
				// attributes the lookup is skipped and an error is logged.
				staticCharacter = itemAttributes.Count == 0 ? null : GSCharacter.ByClassID(itemAttributes[0].val1);

				if (staticCharacter == null)
				{
					Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit type item \"" + item.name +
					               "\" with id \"" + item.ID + "\".");
				}
				else
				{
					InitializedHeroCard(staticCharacter);
				}
				break;

			case ItemCategory.Xp:
				// A quantity of 1 or less falls back to the item's loot token amount.
				InitializeItem(item, item.img, quantity<=1 ? DB.ItemDB.LootTokenAmount(item.ID) : quantity, gachaListItem.multiplier);
				break;

                        case ItemCategory.GuildGift:
                                InitializeItem(item, item.img, quantity, gachaListItem.multiplier);
                                GSGuildGifts gift = GSGuildGifts.ByNameId(item.name_id);
                                m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", gift.reward_item_id);
                                break;

                        default:
				InitializeItem(item, item.img, quantity, gachaListItem.multiplier);
				break;
		}
	}

	public void Clear()
	{
		m_GachaListItem = null;
		m_MaxPulls = 0;
		m_CountPulled = 0;

		m_HeroButton.onClick.RemoveAllListeners();
	}

	// Getters.
	public GSGachaList GetGachaListItem()
	{
		return m_GachaListItem;
	}

	public int GetPullsRemaining()
	{
		// A slot with 3 pulls and 1 taken returns 2.
		return m_MaxPulls-m_CountPulled;
	}

	// Setters.
	public void Pulled()
	{
		SetCountPulled(m_CountPulled + 1);
	}

	public void Reset()
	{
		SetCountPulled(0);
	}

	public void SetCountPulled(int countPulled)
	{
		m_CountPulled = countPulled;

		// A count equal to the maximum already counts as expended, as with 3 of 3.
		bool isExpended = (m_CountPulled >= m_MaxPulls);

		if (isExpended)
		{
			m_ExpendedPanel.SetActive(true);
			m_MainPanel.SetTint(Color.grey);
		}
		else
		{
			m_ExpendedPanel.SetActive(false);
			m_MainPanel.SetTint(Color.white);
		}

		// Set up banners
		if (m_GachaListItem != null && m_MaxPulls > 1)
		{
			m_RareBanner.SetActive(m_GachaListItem.rare);
			m_GenericBanner.SetActive(!m_GachaListItem.rare);
			m_BannerText.gameObject.SetActive(true);
			LocUtil.AssignText(m_BannerText, string.Format(ScriptLocalization.TXT_UI_Gacha_Left.ToUpper(), GameUtil.FormatNumber(m_MaxPulls - m_CountPulled)));
		}
		else if (m_GachaListItem != null && m_GachaListItem.rare)
		{
			m_RareBanner.SetActive(true);
			m_GenericBanner.SetActive(false);
			m_BannerText.gameObject.SetActive(true);
			LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_UI_Gacha_Rare.ToUpper());
		
		}
		else
		{
			m_RareBanner.SetActive(false);
			m_GenericBanner.SetActive(false);
			m_BannerText.gameObject.SetActive(false);
		}
	}

	// Private functions.
	private void InitializeItem(GSItem item, string image, int quantity, int multiplier)
	{
		m_ItemPanel.SetActive(true);
		m_HeroPanel.SetActive(false);
		m_HeroPieceImage.SetActive(false);
		m_ItemImage.gameObject.SetActive(true);

		// Set up texts and icons
		m_ItemImage.SetSprite(image);
		// The shown amount is quantity times the entry's multiplier, so 5 with multiplier 2 reads
		// x10.
		LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(quantity*multiplier));

		// Setup the tooltip info.
		m_Tooltip.m_Interactable = true;

		// Some categories need the key-style tooltip, which also takes the item ID.
		if (TooltipButton.RequiresCustomKeyTooltip(item.category))
			m_Tooltip.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription,item.img);
		else
			m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);

		m_TooltipBloop.m_TransformToBloop = m_ItemImage.transform;
	}

	private void InitializedHeroPiece(GSCharacter staticCharacter, int quantity, int multiplier)
	{
		m_ItemPanel.SetActive(true);
		m_HeroPanel.SetActive(false);
		m_HeroPieceImage.SetActive(true);
		m_ItemImage.gameObject.SetActive(false);

		// Setup the tooltip info.
		m_Tooltip.m_Interactable = false;

		m_HeroImage.SetSprite(staticCharacter.image);
		LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(quantity*multiplier));

		m_TooltipBloop.m_TransformToBloop = m_HeroPanel.transform;

		// Token clicks open hero info with the flag set to true, while the full hero card passes
		// false.
		m_HeroButton.onClick.AddListener(OnTokenHeroClicked);

		m_Character = Character.FromCharacter(staticCharacter);
	}

	private void InitializedHeroCard(GSCharacter staticCharacter)
	{
		m_ItemPanel.SetActive(false);
		m_HeroPanel.SetActive(true);

		// Set up character card
		m_HeroCard.InitializeStaticCharacter(staticCharacter);

		// Setup the tooltip info.
		m_Tooltip.m_Interactable = false;

		m_TooltipBloop.m_TransformToBloop = m_HeroPanel.transform;

		m_HeroButton.onClick.AddListener(OnHeroButtonClicked);

		m_Character = Character.FromCharacter(staticCharacter);
	}

	private void OnHeroButtonClicked()
	{
		if (m_Character != null)
		{
			VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu) {
				menu.SetupFromStatic(m_Character, false);
			});
		}
	}

	private void OnTokenHeroClicked()
	{
		if (m_Character != null)
		{
			VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu) {
				menu.SetupFromStatic(m_Character, true);
			});
		}
	}
}
