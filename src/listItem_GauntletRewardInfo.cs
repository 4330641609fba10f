/*
 * Fills one reward row as an item icon, a hero token image or a full hero card. The item-based
 * Initialize picks the look and quantities by item category, and the category-and-rarity
 * Initialize uses fixed token and gem sprites. Both normally end with SetQuantity and SetChance
 * before activating the row. Hero rows that carry a Button open the hero info menu on click
 * instead of showing a hover tooltip, and m_StaticCharacter holds the character those click
 * handlers use.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_GauntletRewardInfo : MonoBehaviour
{
	/// <summary>
	/// If a unit piece or unit character cannot be found, an error is logged and the row still gets
	/// quantity, chance and activation, but no panel setup. For currency, the stored currency
	/// amount replaces both quantities unless ignoreCurrencyAttributes is set. For Xp, the loot
	/// token amount always replaces them.
	/// </summary>
	public void Initialize(GSItem item, int minQuantity, int maxQuantity, int chanceRating, bool ignoreCurrencyAttributes = false)
	{
		ItemCategory cat = (ItemCategory)item.category;

		// Special data gathering for some items.
		switch (cat)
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
					InitializedHeroPiece(staticCharacter);
				}
				break;
			case ItemCategory.GiveCurrency:
				minQuantity = ignoreCurrencyAttributes ? minQuantity : DB.ItemDB.CurrencyAmount(item.ID);
				maxQuantity = ignoreCurrencyAttributes ? maxQuantity : DB.ItemDB.CurrencyAmount(item.ID);
				InitializeItem(item, DB.ItemDB.CurrencySpritePath(item.ID));
				break;
			default:
				switch (cat) // Handle these separately to avoid duplicated code since the item initialization code is the same but the data gathered above differs
				{
					case ItemCategory.Unit:
						List<GSItemAttributes> attrs = DB.ItemDB.GetItemAttributes(item.ID);
						// The unit's class comes from val1 of its first item attribute; an item
						// with no attributes yields null and logs the error below.
						GSCharacter staticCharacter2 = attrs.Count == 0 ? null : GSCharacter.ByClassID(attrs[0].val1);
						if (staticCharacter2 == null)
						{
							Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit type item \"" + item.name +
									"\" with id \"" + item.ID + "\".");
						}
						else
						{
							InitializedHeroCard(staticCharacter2);
						}
						break;
					case ItemCategory.Xp:
						minQuantity = DB.ItemDB.LootTokenAmount(item.ID);
						maxQuantity = DB.ItemDB.LootTokenAmount(item.ID);
						InitializeItem(item, item.img);
						break;
					case ItemCategory.GuildGift: // Guild Gift base reward so initializes a base sprite and then adds the actual reward chance info from the gift object and its reward.
						InitializeItem(item, item.img);
						GSGuildGifts giftObject = GSGuildGifts.ByNameId(item.name_id);
						if (giftObject == null)
						{
							// A missing gift record returns here, after the base sprite is set but
							// before quantity, chance and activation are applied.
							return;
						}
						m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", giftObject.reward_item_id);
						break;
					// Cases that don't need a special override to handle multiple possible items and just use the base item to initialize it
					default:
						InitializeItem(item, item.img);
						break;
				}
				break;
		}

		SetQuantity(minQuantity, maxQuantity);
		SetChance(chanceRating);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// These tables are indexed directly by rarity, so token rarity must be 0 to 4 and gem rarity 0
	/// to 2. Each image array is kept in the same order as its tooltip array.
	/// </summary>
	private static readonly string[] TOKEN_IMAGES_BY_RARITY = { "Ico_Token_Common", "Ico_Token_Rare", "Ico_Token_VeryRare", "Ico_Token_Epic", "Ico_Token_Legendary" };
	private static readonly string[] TOKEN_TOOLTIPS_BY_RARITY = { "CommonTokens", "RareTokens", "VeryRareTokens", "EpicTokens", "LegendaryTokens" };

	private static readonly string[] GEM_IMAGES_BY_RARITY = { "Ico_Gems_Lesser", "Ico_Gems_Giant", "Ico_Gems_Titan" };
	private static readonly string[] GEM_TOOLTIPS_BY_RARITY = { "LesserGems", "GiantGems", "TitanGems" };

	/// <summary>
	/// Builds an item-style row without a GSItem, for UnitPiece and awakeGem rewards known only by
	/// category and rarity.
	/// </summary>
	public void Initialize(ItemCategory category, int rarity, int minQuantity, int maxQuantity, int chanceRating)
	{
		m_ItemPanel.SetActive(true);
		m_HeroPanel.SetActive(false);
		m_HeroPieceImage.SetActive(false);
		m_ItemImage.gameObject.SetActive(true);

		if (category == ItemCategory.UnitPiece)
		{
			m_ItemImage.SetSprite(TOKEN_IMAGES_BY_RARITY[rarity], false);
			m_Tooltip.SetTooltip(TOKEN_TOOLTIPS_BY_RARITY[rarity]);
		}
		else if (category == ItemCategory.awakeGem)
		{
			m_ItemImage.SetSprite(GEM_IMAGES_BY_RARITY[rarity], false);
			m_Tooltip.SetTooltip(GEM_TOOLTIPS_BY_RARITY[rarity]);
		}
		else
		{
			// Unsupported categories return before quantity, chance and activation, so the row
			// keeps whatever active state it had.
			Debug.LogError("listItem_GauntletRewardInfo.InitializeItem: Category " + category + " is not supported.");
			return;
		}

		m_TooltipBloop.m_TransformToBloop = m_ItemImage.transform;

		SetQuantity(minQuantity, maxQuantity);
		SetChance(chanceRating);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Equal bounds give a single value, so 3 and 3 give one x-prefixed number. Unequal bounds give
	/// a range, and the maximum moves onto its own line once it reaches 10000. For example, 50 to
	/// 20000 is split across two lines, while 50 to 9999 stays on one.
	/// </summary>
	private void SetQuantity(int minQuantity, int maxQuantity)
	{
		// Set the quantity text.
		if (minQuantity == maxQuantity)
		{
			LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber((long)minQuantity));
		}
		else if (maxQuantity < 10000)
		{
			LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber((long)minQuantity) + " - x" + GameUtil.FormatNumber((long)maxQuantity));
		}
		else
		{
			LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber((long)minQuantity) + " - \nx" + GameUtil.FormatNumber((long)maxQuantity));
		}
		m_QuantityText.gameObject.SetActive(true);
	}

	/// <summary>
	/// A rating of 0 shows the low banner, 1 shows the high banner, and any other value, negative
	/// included, shows the always banner. Each branch turns off the other two banners and writes
	/// the upper-cased localized label.
	/// </summary>
	private void SetChance(int chanceRating)
	{
		// Gauntlet rewards use disabled banner text, so we don't set it.
		if (m_BannerText != null)
		{
			m_BannerText.gameObject.SetActive(true);
			if (chanceRating == 0)
			{
				m_AlwaysBanner.SetActive(false);
				m_HighBanner.SetActive(false);
				m_LowBanner.SetActive(true);
				LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_Low.ToUpper());
			}
			else if (chanceRating == 1)
			{
				m_AlwaysBanner.SetActive(false);
				m_HighBanner.SetActive(true);
				m_LowBanner.SetActive(false);
				LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_High.ToUpper());
			}
			else
			{
				m_AlwaysBanner.SetActive(true);
				m_HighBanner.SetActive(false);
				m_LowBanner.SetActive(false);
				LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_Always.ToUpper());
			}
		}
	}

	private void InitializeItem(GSItem item, string image)
	{
		m_ItemPanel.SetActive(true);
		m_HeroPanel.SetActive(false);
		m_HeroPieceImage.SetActive(false);
		m_ItemImage.gameObject.SetActive(true);

		// Set the item image.
		m_ItemImage.SetSprite(image, false);

		// set the tooltip
		if (TooltipButton.RequiresCustomKeyTooltip(item.category))
		{
			// Categories that need a key tooltip also pass the item ID along with the name,
			// description and image.
			m_Tooltip.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
		}
		else
		{
			m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
		}
		// The bloop effect targets the item image, which is the image just made visible.
		m_TooltipBloop.m_TransformToBloop = m_ItemImage.transform;
	}

	/// <summary>
	/// Hero piece rows reuse the item panel but swap the item image for the hero piece image; the
	/// character is stored for OnHeroTokenClicked.
	/// </summary>
	private void InitializedHeroPiece(GSCharacter staticCharacter)
	{
		m_StaticCharacter = staticCharacter;

		m_ItemPanel.SetActive(true);
		m_HeroPanel.SetActive(false);
		m_HeroPieceImage.SetActive(true);
		m_ItemImage.gameObject.SetActive(false);

		// Set the hero image
		m_HeroImage.SetSprite(staticCharacter.image, false);

		// If the button is enabled for this piece, set up a click callback and disable the hover tooltip
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnHeroTokenClicked);
			m_Tooltip.enabled = false;
		}
		else
		{
			// set the tooltip
			m_Tooltip.SetCustomTooltipWithHeroToken(staticCharacter.localizedDisplayName + " " + staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id);
		}
		m_TooltipBloop.m_TransformToBloop = m_HeroPieceImage.transform;
	}

	private void InitializedHeroCard(GSCharacter staticCharacter)
	{
		m_StaticCharacter = staticCharacter;

		m_ItemPanel.SetActive(false);
		m_HeroPanel.SetActive(true);

		// Initialize the hero card
		m_HeroCard.InitializeStaticCharacter(m_StaticCharacter);

		// If the button is enabled for this card, set up a click callback and disable the hover tooltip
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnHeroButtonClicked);
			m_Tooltip.enabled = false;
		}
		else
		{
			// set the tooltip
			m_Tooltip.SetCustomTooltipWithHeroCard(m_StaticCharacter.localizedDisplayName + " " + m_StaticCharacter.localizedName, m_StaticCharacter.localizedStory, m_StaticCharacter.id);
		}
		// The bloop effect follows the hero panel here, matching the panel that this method makes
		// visible.
		m_TooltipBloop.m_TransformToBloop = m_HeroPanel.transform;
	}


	/// <summary>
	/// Builds a Character from the stored static character and opens the hero info menu with it.
	/// This card handler passes false as the second SetupFromStatic argument and the token handler
	/// passes true, which is their only difference.
	/// </summary>
	private void OnHeroButtonClicked()
	{
		if (m_StaticCharacter != null)
		{
			Character hero = Character.FromCharacter(m_StaticCharacter, 0, 0, -1);
			if (hero != null)
			{
				VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) => menu.SetupFromStatic(hero, false));
			}
		}
	}

	private void OnHeroTokenClicked()
	{
		if (m_StaticCharacter != null)
		{
			Character hero = Character.FromCharacter(m_StaticCharacter, 0, 0, -1);
			if (hero != null)
			{
				VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) => menu.SetupFromStatic(hero, true));
			}
		}
	}
}
