/*
 * Fills one portal reward tile from a multipurpose item id and opens hero details when the tile is
 * clicked. Initialize hides the reward image, token border and hero portrait, then shows at most
 * one of them: the portrait for hero items, the framed token for hero-token items, a plain image
 * with tooltip for other items, or the coin icon for coin currency. The item it finds is kept in
 * m_Item, which OnClick reads to choose between hero and token details. SetPortalSlot looks up
 * PortalSlotInfo from the portal id and PortalGachaIndex, and PortalSlotTier reads its tier.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

/**
* This component handles the inner working of a single reward tile in the reward list of the portal gacha.
* A tile, despite having differences in art style/color, still has the same layout as this tile has an Icon, FG, and Tint, an x#, and FreshCase0 + FreshCase1.
*/
public partial class PortalRewardTile : MonoBehaviour
{
	/// <summary>
	/// Returns -1 when PortalSlotInfo was never assigned, for example because SetPortalSlot was not
	/// called or the index was negative.
	/// </summary>
	public int PortalSlotTier
	{
		get 
		{
			if (PortalSlotInfo != null)
			{
				return PortalSlotInfo.m_SlotTier;
			}
			else
			{
				return -1;
			}
		}
	}

	public void SetPortalSlot(string activePortalID)
	{
		// A negative PortalGachaIndex skips the lookup and keeps whatever PortalSlotInfo already
		// holds.
		if (PortalGachaIndex >= 0)
		{
			// create pair of GSPortal.id and index(weight) when reward pulls for the GSPortalSlot.
			PortalSlotInfo = GSPortalSlot.GetPortalSlotForIndex(activePortalID, PortalGachaIndex);
		}
	}

	public void Initialize(string mpItemID, int pulls = 0)
	{
		// Every visual root is hidden first, so a reused tile shows only the branch chosen below.
		// m_JustCallback starts as true, and only the generic-item and coin branches set it back
		// to false once they have given the tooltip its content.
		m_RewardImage.gameObject.SetActive(false);
        m_TokenBorder.gameObject.SetActive(false);
        m_HeroPortrait.gameObject.SetActive(false);
        m_Tooltip.m_JustCallback = true;

        GSItemMultipurpose mp = GSItemMultipurpose.ByID(mpItemID);
		if (mp != null)
		{
			if (!string.IsNullOrEmpty(mp.item_nameid))
			{
				GSItem item = GSItem.ByNameId(mp.item_nameid);
				// The quantity shown is the minimum amount, so a min of 5 displays "x5".
				int quant = mp.min.Value;
				if (item != null)
				{
                    m_Item = item;
					m_QuantityText.text = "x" + quant.ToString();

                    if(m_Item.category == (int)CategoryTypes.ItemCategory.HEROES)
                    {
                        // The first attribute's val1 of a hero item is used as the character class
                        // id for the portrait and rarity icon lookups.
                        GSCharacter hero = GSCharacter.ByClassID(ItemDB.GetItemAttributes(m_Item.ID)[0].val1);
                        m_HeroPortrait.SetSprite(hero.image);
                        m_HeroRarity.SetSprite(hero.rarityIcon);
                        m_HeroPortrait.gameObject.SetActive(true);
                    }
                    else if(m_Item.category == (int)CategoryTypes.ItemCategory.HEROTOKENS)
                    {
                        GSCharacter hero = GSCharacter.ByTokenID(m_Item.ID);
                        m_TokenImage.SetSprite(hero.image);
                        SetHeroTokenFrame(hero);
                        m_TokenBorder.gameObject.SetActive(true);
                    }
                    else
                    {
                        // Categories that need a key tooltip get one built with the item ID as
                        // well; all others get the plain name, description and image tooltip.
                        if (TooltipButton.RequiresCustomKeyTooltip(item.category))
                        {
                            m_Tooltip.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
                        }
                        else
                        {
                            m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
                        }
                        
                        m_Tooltip.m_JustCallback = false;

                        m_RewardImage.SetSprite(item.img);
                        m_RewardImage.gameObject.SetActive(true);
                    }
				}
			}
			else if (mp.currency_type == LocalUser.CurrencyEnum.coins)
			{
				// Entries with no item_nameid are treated as currency, and only coins are drawn,
				// so any other currency leaves the tile without an image or quantity.
				m_Tooltip.GenerateFromCurrency((int)LocalUser.CurrencyEnum.coins);
                m_Tooltip.m_JustCallback = false;

                m_RewardImage.SetSprite("Ico_Coin");
				m_QuantityText.text = "x" + mp.min.Value.ToString();
				m_RewardImage.gameObject.SetActive(true);
			}
		}

		// The pull label is optional on the prefab; 10 pulls shows "x10", and zero or fewer hides
		// the label.
		if (m_PullCountText != null)
		{
			if (pulls > 0)
			{
				m_PullCountText.text = "x" + pulls.ToString();
			}
			else
			{
				m_PullCountText.gameObject.SetActive(false);
			}
		}

		gameObject.SetActive(true);
	}

    private void SetHeroTokenFrame(GSCharacter hero)
    {
        // Each of the five affinity strings picks its own token back sprite; any other affinity
        // leaves the border sprite unchanged.
        if(Core.Str.Equals(hero.affinity, "Dark"))
        {
            m_TokenBorder.SetSprite("Large_hero_token_back_Dark");
        }
        else if (Core.Str.Equals(hero.affinity, "Elemental"))
        {
            m_TokenBorder.SetSprite("Large_hero_token_back_Elemental");
        }
        else if (Core.Str.Equals(hero.affinity, "Gaea"))
        {
            m_TokenBorder.SetSprite("Large_hero_token_back_Gaea");
        }
        else if (Core.Str.Equals(hero.affinity, "Mirror"))
        {
            m_TokenBorder.SetSprite("Large_hero_token_back_Mirror");
        }
        else if (Core.Str.Equals(hero.affinity, "Wyld"))
        {
            m_TokenBorder.SetSprite("Large_hero_token_back_Wyld");
        }
    }

    public void OnClick()
    {
        // A tile whose Initialize never found an item ignores clicks.
        if(m_Item == null)
        {
            return;
        }

        // Only hero and hero-token items open the hero info menu; clicks on other categories do
        // nothing.
        if(m_Item.category == (int)CategoryTypes.ItemCategory.HEROES)
        {
            GSCharacter hero = GSCharacter.ByClassID(ItemDB.GetItemAttributes(m_Item.ID)[0].val1);
            if (hero != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
                {
                    menu.SetupFromStatic(hero, false);
                });
            }
        }
        else if(m_Item.category == (int)CategoryTypes.ItemCategory.HEROTOKENS)
        {
            GSCharacter heroPiece = GSCharacter.ByTokenID(m_Item.ID);
            if (heroPiece != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
                {
                    // The token branch passes true where the hero-item branch passes false.
                    menu.SetupFromStatic(heroPiece, true);
                });
            }
        }
    }
}
