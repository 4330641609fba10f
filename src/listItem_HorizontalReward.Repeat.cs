/*
 * Builds horizontal reward rows from item data. CreateRewardItems expands reward and multipurpose
 * items into at most three rows each, or one row for any other item, and places them under a
 * container. InstantiateAsItem picks a factory by category. Each factory loads a fresh prefab
 * through the private Instantiate and calls the matching Setup method, which shows a sprite, hero
 * piece, hero portrait or pet along with quantity text and a tooltip. Hero and hero piece rows
 * that have a Button open hero info on click instead of using the tooltip.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using DB;
using GameState;
using Metagame;
using Metagame.Data;
using Metagame.Analytics;
using Store;

public partial class listItem_HorizontalReward : MonoBehaviour
{
    public static void CreateRewardItems(GSItem item, int quantity, Transform container)
    {
        int count = 0;
        listItem_HorizontalReward listItem;

        switch (item.category)
        {
            case (int)ItemCategory.Reward:
                // Reward items show their flattened contents, each with its minimum quantity and
                // no range.
                foreach (var reward in CraftingDB.FlattenItemQC(item.ID))
                {
                    // Only the first three entries get rows, and the rest are dropped.
                    if (count >= 3)
                        break;

                    listItem = listItem_HorizontalReward.InstantiateAsItem(reward.item, reward.minQuantity);
                    // SetParent with worldPositionStays false, together with the scale and
                    // position resets, keeps the prefab's own size and places it at the
                    // container's anchor.
                    listItem.transform.SetParent(container, false);
                    listItem.GetComponent<RectTransform>().localScale = Vector3.one;
                    listItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    count++;
                }
                break;
            case (int)ItemCategory.Multipurpose:
                {
                    var rewards = CraftingDB.FlattenMultipurposeQC(item.name_id);
                    foreach (var reward in rewards)
                    {
                        if (count >= 3)
                            break;

                        // Currency entries use the currency sprite but keep the source item for
                        // the tooltip. Both branches pass max, so a min to max range can show.
                        if (reward.currencyType != CurrencyType.NotACurrency)
                        {
                            listItem = listItem_HorizontalReward.InstantiateAsGeneric(ItemDB.CurrencySpritePath(reward.currencyType), reward.minQuantity, reward.item, reward.maxQuantity);
                        }
                        else
                        {
                            listItem = listItem_HorizontalReward.InstantiateAsItem(reward.item, reward.minQuantity, reward.maxQuantity);
                        }

                        listItem.transform.SetParent(container, false);
                        listItem.GetComponent<RectTransform>().localScale = Vector3.one;
                        listItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                        count++;
                    }
                    break;
                }
            default:
                // Any other category becomes a single row of the item with the caller's quantity.
                listItem = listItem_HorizontalReward.InstantiateAsItem(item, quantity);
                listItem.transform.SetParent(container, false);
                listItem.GetComponent<RectTransform>().localScale = Vector3.one;
                listItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                break;
        }
    }
    
    /// <summary>
    /// Returns null for a null item or for a hero item without attributes. An unhandled category
    /// logs an error and returns an empty row.
    /// </summary>
    public static listItem_HorizontalReward InstantiateAsItem(GSItem item, int quantity = 1, int max = -1)
    {
        if (item == null)
            return null;

        switch (item.category)
        {
            case (int)ItemCategory.Hero:
                // Only the first attribute is used. stringValA names the character when it is set;
                // otherwise val1 is looked up as a class ID.
                var attributes = ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
                if (attributes == null)
                {
                    Debug.LogErrorFormat("GSItem {0} does not have any GSItemAttributes!", item.ID);
                    return null;
                }
                if (!string.IsNullOrEmpty(attributes.stringValA))
                    return InstantiateAsHero(GSStaticData<GSCharacter>.ByID(attributes.stringValA), quantity);
                return InstantiateAsHero(GSCharacter.ByClassID(attributes.val1), quantity);

            case (int)ItemCategory.HeroPiece:
                return InstantiateAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity, max);

            case (int)ItemCategory.Currency:
                // Currency rows take their amount from ItemDB.CurrencyAmount, not from the
                // quantity argument.
                return InstantiateAsGeneric(ItemDB.CurrencySpritePath(item.ID), ItemDB.CurrencyAmount(item.ID), item, max);

            case (int)ItemCategory.Pet:
                var pet = GSPet.ByItemID(item.ID);
                // Pets always pass quantity 1, and SetupAsGSPet empties the quantity text anyway.
                return InstantiateAsPet(item, pet, 1);

            case (int)ItemCategory.Equipment:
            case (int)ItemCategory.Material:
            case (int)ItemCategory.PetPiece:
            case (int)ItemCategory.Potion:
            case (int)ItemCategory.MailCoin:
            case (int)ItemCategory.BLoot:
            case (int)ItemCategory.Multipurpose:
            case (int)ItemCategory.Booster:
            case (int)ItemCategory.Bundle:
            case (int)ItemCategory.Key:
            case (int)ItemCategory.Ticket:
            case (int)ItemCategory.Chest:
                // A null item image becomes an empty sprite name.
                return InstantiateAsGeneric(item.img ?? string.Empty, quantity, item, max);

            default:
                Debug.LogError(typeof(listItem_HorizontalReward).Name + ": Couldn't handle item category: " + ((ItemCategory)item.category).ToString());
                return Instantiate();
        }
    }

    public static listItem_HorizontalReward InstantiateAsGeneric(string spriteName, int quantity, GSItem item, int max = -1)
    {
        listItem_HorizontalReward result = Instantiate();
        // m_Item is set before SetupAsGeneric because its tooltip branch reads it.
        result.m_Item = item;
        result.SetupAsGeneric(spriteName, quantity, max);
        return result;
    }

    public static listItem_HorizontalReward InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity, int max = -1)
    {
        listItem_HorizontalReward result = Instantiate();
        result.SetupAsHeroPiece(staticCharacter, quantity, max);
        return result;
    }

    public static listItem_HorizontalReward InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null)
    {
        listItem_HorizontalReward result = Instantiate();
        result.SetupAsHero(staticCharacter, quantity);
        return result;
    }

    public static listItem_HorizontalReward InstantiateAsPet(GSItem item, GSPet pet, int quantity)
    {
        listItem_HorizontalReward result = Instantiate();
        result.SetupAsGSPet(item, pet, quantity);
        return result;
    }

    /// <summary>
    /// Every factory starts from a new copy of the bundled prefab.
    /// </summary>
    private static listItem_HorizontalReward Instantiate()
    {
        var listItemObject = GameObject.Instantiate(DMBundleUtil.LoadAsset<GameObject>("listItem_HorizontalReward"));
        return listItemObject.GetComponent<listItem_HorizontalReward>();
    }

    /// <summary>
    /// Stores the item for the tooltip, then shows the quantity without a range.
    /// </summary>
    public void SetupAsGeneric(string spriteName, int quantity, GSItem item)
    {
        m_Item = item;
        SetupAsGeneric(spriteName, quantity, -1);
    }
    public void SetupAsGeneric(string spriteName, int quantity, int max = -1)
    {
        this.rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(spriteName);

        // A range shows only when max is positive and above quantity. For example, 5 with max 10
        // gives 'x5 - x10', while 5 with max 3 or -1 gives 'x5'.
        quantityText.text = "x" + quantity + (max <= 0 || max <= quantity ? string.Empty : " - x" + max);

        if (m_Tooltip != null && m_Item != null)
        {
            // Categories that need a custom key register the tooltip under the item ID. Other
            // categories pass the name, description and image directly.
            if (TooltipButton.RequiresCustomKeyTooltip(m_Item.category))
            {
                //Use the item ID as the lookup key.
                m_Tooltip.SetCustomTooltipForKey(m_Item.ID, m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
            }
            else
            {
                //Go directly to custom.
                m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
            }
        }
        else if (m_Tooltip != null && spriteName.Contains("Crowns"))
        {
            // This fallback runs only when there is no item and a tooltip component exists. It uses the
            // sprite name to pick a built-in tooltip.
            m_Tooltip.SetTooltip("Crowns");
        }
        else if (m_Tooltip != null && spriteName.Contains("Coin"))
        {
            // This is checked after 'Crowns', so a sprite name holding both words gets the crowns
            // tooltip. A sprite name matching neither leaves the tooltip untouched.
            m_Tooltip.SetTooltip("Coins");
        }
    }
	
    public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity, int max = -1)
    {
        this.heroPieceParent.SetActive(true);
        this.heroPieceImage.SetSprite(staticCharacter.image);

        this.quantityText.text = "x" + quantity + (max <= 0 || max <= quantity ? string.Empty : " - x" + max);
        // A runtime Character built from the static one is kept for the click handler.
        m_CachedHero = Character.FromCharacter(staticCharacter);
        m_HeroButton = GetComponent<Button>();
        // With a Button, the click opens hero info and the tooltip is disabled. Without one, the
        // tooltip shows the hero card.
        if(m_HeroButton != null)
        {
            m_HeroButton.onClick.AddListener(OnHeroTokenClicked);
            if (m_Tooltip != null)
                m_Tooltip.enabled = false;
        }
        else
        {
            if (m_Tooltip != null)
                m_Tooltip.SetCustomTooltipWithHeroCard(string.Format("{0} {1}", staticCharacter.localizedDisplayName, staticCharacter.localizedName),
                    staticCharacter.localizedStory, staticCharacter.id);
        }
    }

    public void SetupAsHero(GSCharacter staticCharacter, int quantity)
    {
        // Follows the same pattern as SetupAsHeroPiece, but with a portrait, no quantity range, a
        // hero token tooltip and OnHeroButtonClicked.
        heroParent.SetActive(true);
        heroPortrait.InitializeStaticCharacter(staticCharacter);
        quantityText.text = "x" + quantity;
        m_CachedHero = Character.FromCharacter(staticCharacter);
        m_HeroButton = GetComponent<Button>();
        if (m_HeroButton != null)
        {
            m_HeroButton.onClick.AddListener(OnHeroButtonClicked);
            if (m_Tooltip != null)
                m_Tooltip.enabled = false;
        }
        else
        {
            if (m_Tooltip != null)
                m_Tooltip.SetCustomTooltipWithHeroToken(string.Format("{0} {1}", staticCharacter.localizedDisplayName, staticCharacter.localizedName),
                    staticCharacter.localizedStory, staticCharacter.id);
        }
    }

    public void SetupAsGSPet(GSItem item, GSPet pet, int quantity)
    {
        this.rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(pet.image);
        // The quantity label is emptied yet still tinted with the pet's rarity colour.
        this.quantityText.text = string.Empty;
        quantityText.color = pet.rarityColor;

        if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithImage(string.Format("{0} ", pet.localizedName), item.localizedDisplayDescription, pet.image);
        }
    }

    /// <summary>
    /// The two click handlers differ only in the flag passed to Menu_HeroInfo.Setup: false here,
    /// and true for hero pieces.
    /// </summary>
    void OnHeroButtonClicked()
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
        {
            menu.Setup(m_CachedHero, false);
        });
    }

    void OnHeroTokenClicked()
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
        {
            menu.Setup(m_CachedHero, true);
        });
    }
}
