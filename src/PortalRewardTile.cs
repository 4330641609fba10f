/*
 * Fills a reward tile from a multipurpose item ID. Depending on the item it shows a hero portrait,
 * a hero token with an affinity frame, a generic item image with a tooltip, or a coin amount, plus
 * an optional pull count. The resolved item is kept, so OnClick can open the hero info menu for
 * hero and hero token items. SetPortalSlot separately finds the portal slot for the inspector-set
 * gacha index, and PortalSlotTier reports that slot's tier.
 */
using UnityEngine;
using UnityEngine.UI;

//---
public class PortalRewardTile : MonoBehaviour
{
    [SerializeField]
    SpriteSwapper m_RewardImage;
    [SerializeField]
    Text m_QuantityText;
    [SerializeField]
    TooltipButton m_Tooltip;

    [SerializeField]
    SpriteSwapper m_TokenBorder;
    [SerializeField]
    SpriteSwapper m_TokenImage;
    [SerializeField]
    SpriteSwapper m_HeroPortrait;
    [SerializeField]
    SpriteSwapper m_HeroRarity;

    [SerializeField]
    Text m_PullCountText;

    /// <summary>
    /// Stays null until SetPortalSlot finds a slot; PortalSlotTier returns -1 while it is null.
    /// </summary>
    GSPortalSlot PortalSlotInfo;

    [SerializeField]
    private int PortalGachaIndex = -1;

    GSItem m_Item;

    public int PortalSlotTier
    {
        get
        {
            if (PortalSlotInfo != null)
            {
                return PortalSlotInfo.m_SlotTier;
            }

            return -1;
        }
    }

    public void SetPortalSlot(string activePortalID)
    {
        if (PortalGachaIndex >= 0)
        {
            PortalSlotInfo = GSPortalSlot.GetPortalSlotForIndex(activePortalID, PortalGachaIndex);
        }
    }

    public void Initialize(string mpItemID, int pulls = 0)
    {
        // Every display variant is hidden first, so a reused tile shows only the branch chosen
        // below.
        m_RewardImage.gameObject.SetActive(false);
        m_TokenBorder.gameObject.SetActive(false);
        m_HeroPortrait.gameObject.SetActive(false);
        // Starts as true; only the generic item and coin branches clear it, so hero and token
        // tiles keep it.
        m_Tooltip.m_JustCallback = true;

        GSItemMultipurpose mpItem = GSItemMultipurpose.ByID(mpItemID);

        if (mpItem != null)
        {
            if (!string.IsNullOrEmpty(mpItem.item_nameid))
            {
                GSItem item = GSItem.ByNameId(mpItem.item_nameid);
                // Only the item's min value is shown as the quantity; for example, a min of 5
                // displays "x5".
                int count = (int)mpItem.min;

                if (item != null)
                {
                    // Kept for OnClick; the coin branch and unmatched IDs do not assign it.
                    m_Item = item;
                    m_QuantityText.text = "x" + count;

                    if (m_Item.category == 3) //hero
                    {
                        // The hero's class ID is read from val1 of the item's first attribute.
                        GSCharacter hero = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(m_Item.ID)[0].val1);
                        m_HeroPortrait.SetSprite(hero.image);
                        m_HeroRarity.SetSprite(hero.rarityIcon);
                        m_HeroPortrait.gameObject.SetActive(true);
                    }
                    else if (m_Item.category == 11) //hero token
                    {
                        GSCharacter hero = GSCharacter.ByTokenID(m_Item.ID);
                        m_TokenImage.SetSprite(hero.image);
                        SetHeroTokenFrame(hero);
                        m_TokenBorder.gameObject.SetActive(true);
                    }
                    else
                    {
                        // Some categories need a tooltip keyed by item ID; the rest get a plain
                        // name, description and image tooltip.
                        if(TooltipButton.RequiresCustomKeyTooltip(m_Item.category))
                        {
                            m_Tooltip.SetCustomTooltipForKey(m_Item.ID, m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
                        }
                        else
                        {
                            m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
                        }

                        m_Tooltip.m_JustCallback = false;
                        m_RewardImage.SetSprite(m_Item.img);
                        m_RewardImage.gameObject.SetActive(true);
                    }
                }
            }
            else if (mpItem.currency_type == LocalUser.CurrencyEnum.coins)
            {
                m_Tooltip.GenerateFromCurrency((int)LocalUser.CurrencyEnum.coins);
                m_Tooltip.m_JustCallback = false;
                m_RewardImage.SetSprite("Ico_Coin");
                m_QuantityText.text = "x" + (int)mpItem.min;
                m_RewardImage.gameObject.SetActive(true);
            }
        }

        //Only for Barrel Tiles
        if(m_PullCountText != null)
        {
            if (pulls > 0)
            {
                m_PullCountText.text = "x" + pulls;
            }
            else
            {
                m_PullCountText.gameObject.SetActive(false);
            }
        }

        // The tile is activated even when mpItemID matched nothing; in that case all variant
        // images stay hidden.
        gameObject.SetActive(true);
    }

    void SetHeroTokenFrame(GSCharacter hero)
    {
        // An affinity other than the five listed leaves the border sprite as it was.
        if (Core.Str.Equals(hero.affinity, "Dark"))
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
        // Does nothing until Initialize has stored an item.
        if(m_Item == null)
        {
            return;
        }

        // Only hero (3) and hero token (11) items open Menu_HeroInfo; the token path passes true
        // to SetupFromStatic.
        if(m_Item.category == 3)
        {
            GSCharacter hero = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(m_Item.ID)[0].val1);
            if(hero != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
                {
                    menu.SetupFromStatic(hero);
                });
            }
        }
        else if(m_Item.category == 11)
        {
            GSCharacter heroPiece = GSCharacter.ByTokenID(m_Item.ID);
            if(heroPiece != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
                {
                    menu.SetupFromStatic(heroPiece, true);
                });
            }
        }
    }
}
