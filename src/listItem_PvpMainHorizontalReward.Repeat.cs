/*
 * Turns one game item into a single horizontal reward cell. SetupWithItem and SetupWithQCItem
 * choose a SetupAs method by item.category, which turns on one visual (the reward image, the hero
 * piece image or the hero portrait), writes the quantity text and configures the tooltip. Fixed
 * amounts show as "x5" and ranges as "2-5". Hero and hero-piece setups cache a Character and, when
 * this GameObject has a Button, attach a click that opens the hero info menu in place of the
 * tooltip. The fields m_Item, m_RewardCategory and m_CachedHero keep the state from the latest
 * setup call.
 */
using System.Linq;
using DB;
using FTP;
using FTP.Loadout;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_PvpMainHorizontalReward : MonoBehaviour
{
    /// <summary>
    /// A null item leaves the cell exactly as it was, with no visual enabled and no text written.
    /// </summary>
    public void SetupWithItem(GSItem item, int quantity)
    {
        if (item == null)
        {
            return;
        }

        switch (item.category)
        {
            case (int)ItemCategory.Unit:
            {
                // The hero class ID is read from val1 of the item's first attribute and resolved
                // to a GSCharacter.
                SetupAsHero(GSCharacter.ByClassID(ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1),
                    quantity);
                break;
            }
            case (int)ItemCategory.UnitPiece:
            {
                SetupAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity);
                break;
            }
            case (int)ItemCategory.Currency:
            {
                // Currency ignores the quantity argument and shows ItemDB.CurrencyAmount for the
                // item instead.
                SetupAsGeneric(ItemDB.CurrencySpritePath(item.ID), ItemDB.CurrencyAmount(item.ID), item);
                break;
            }
            case (int) ItemCategory.SpiritPet:
            {
                GSPet gsPet = GSPet.ByItemID(item.ID);
                // A spirit pet is always shown as "x1", whatever quantity was passed.
                SetupAsGSPet(gsPet, 1);
                break;
            }
            case ((int)ItemCategory.Experience):
            {
                // Experience items use the fixed sprite "xp_v1" rather than the item's own image.
                SetupAsGeneric("xp_v1", quantity, item);
                break;
            }
            default:
            {
                // A null img becomes an empty sprite name, so SetSprite never receives null.
                SetupAsGeneric(item.img == null ? string.Empty : item.img, quantity, item);
                break;
            }
                
        }
    }

    /// <summary>
    /// Shows a range of possible quantities. When both bounds are equal the fixed-quantity path is
    /// used, so (3, 3) shows "x3" and (2, 5) shows "2-5". In the equal case a currency shows
    /// CurrencyAmount rather than the bound.
    /// </summary>
    public void SetupWithQCItem(GSItem item, int minquantity, int maxquantity)
    {
        if (item == null)
        {
            return;
        }

        if (minquantity == maxquantity)
        {
            SetupWithItem(item, minquantity);
        }
        else
        {
            switch (item.category)
            {
                case (int) ItemCategory.Unit:
                {
                    SetupAsQCHero(
                        GSCharacter.ByClassID(ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1), minquantity,
                        maxquantity);
                    break;
                }
                case (int) ItemCategory.UnitPiece:
                {
                    SetupAsQCHeroPiece(GSCharacter.ByTokenID(item.ID), minquantity, maxquantity);
                    break;
                }
                case (int) ItemCategory.Currency:
                {
                    // Unlike the fixed path, a currency range shows the given bounds and not
                    // ItemDB.CurrencyAmount.
                    SetupAsQCGeneric(ItemDB.CurrencySpritePath(item.ID), minquantity, maxquantity, item);
                    break;
                }
                case (int) ItemCategory.SpiritPet:
                {
                    GSPet gsPet = GSPet.ByItemID(item.ID);
                    SetupAsQCGSPet(gsPet, minquantity, maxquantity);
                    break;
                }
                case ((int)ItemCategory.Experience):
                {
                    SetupAsQCGeneric("xp_v1", minquantity, maxquantity, item);
                    break;
                }
                
                default:
                {
                    SetupAsQCGeneric(item.img == null ? string.Empty : item.img, minquantity, maxquantity, item);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// item must not be null, because its category is read to set m_RewardCategory before the
    /// tooltip null check.
    /// </summary>
    public void SetupAsGeneric(string spriteName, int quantity, GSItem item)
    {
        m_Item = item;
        m_RewardCategory = (int)m_Item.category;
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(spriteName, false);
        // A quantity of 12 renders as "x12".
        quantityText.text = "x" + quantity;
        if (m_Tooltip != null  && m_Item != null)
        {
            // Categories that need a key tooltip get one built from the item ID. All other
            // categories get a plain image tooltip with the item's name, description and image.
            if (TooltipButton.RequiresCustomKeyTooltip(item.category))
            {
                m_Tooltip.SetCustomTooltipForKey(m_Item.ID , m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img, null);
            }
            else
            {
                m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img, null);
            }
        }
    }

    public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        m_RewardCategory = (int)ItemCategory.UnitPiece;
        heroPieceParent.SetActive(true);
        heroPieceImage.SetSprite(staticCharacter.image, false);
        quantityText.text = "x" + quantity;
        SetupTokenButton(staticCharacter);
    }

    /// <summary>
    /// Records PlayableCharacter rather than Unit as the category, even though it is reached from
    /// Unit items.
    /// </summary>
    public void SetupAsHero(GSCharacter staticCharacter, int quantity)
    {
        m_RewardCategory = (int)ItemCategory.PlayableCharacter;
        heroPortrait.gameObject.SetActive(true);
        heroPortrait.InitializeStaticCharacter(staticCharacter);
        quantityText.text = "x" + quantity;
        SetupHeroButton(staticCharacter);
    }

    /// <summary>
    /// The tooltip's second line starts as the pet's localized rarity. It is replaced by the item's
    /// description when the pet's itemID resolves in ItemDB.
    /// </summary>
    public void SetupAsPet(Pet pet, int quantity)
    {
        m_RewardCategory = (int)ItemCategory.SpiritPet;
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(pet.image, false);
        quantityText.text = "x" + quantity;
        string rarityName = pet.localizedRarity;
        var itemToCheck = ItemDB.GetItem(pet.itemID);
        if (itemToCheck != null)
        {
            rarityName = itemToCheck.localizedDisplayDescription;
        }
        if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, rarityName, pet.image, null);
        }
    }

    public void SetupAsGSPet(GSPet pet, int quantity)
    {
        m_RewardCategory = (int)ItemCategory.SpiritPet;
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(pet.image, false);
        quantityText.text = "x" + quantity;
        // The quantity text takes the pet's rarity color. The non-GS pet setups leave the color
        // unchanged.
        quantityText.color = pet.rarityColor;
        string rarityName = pet.localizedRarity;
        var itemToCheck = ItemDB.GetItem(pet.itemID);
        if (itemToCheck != null)
        {
            rarityName = itemToCheck.localizedDisplayDescription;
        }
        if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, rarityName, pet.image, null);
        }
    }

    public void SetupAsQCGeneric(string spriteName, int minquantity, int maxquantity, GSItem item)
    {
        m_Item = item;
        m_RewardCategory = (int)m_Item.category;
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(spriteName, false);
        quantityText.text = minquantity + "-" + maxquantity;
        if (m_Tooltip != null && m_Item != null)
        {
            if (TooltipButton.RequiresCustomKeyTooltip(m_Item.category))
            {
                m_Tooltip.SetCustomTooltipForKey(m_Item.ID , m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img, null);
            }
            else
            {
                m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img, null);
            }
        }
    }

    public void SetupAsQCHeroPiece(GSCharacter staticCharacter, int minquantity, int maxquantity)
    {
        m_RewardCategory = (int)ItemCategory.UnitPiece;
        heroPieceParent.SetActive(true);
        heroPieceImage.SetSprite(staticCharacter.image, false);
        quantityText.text = minquantity + "-" + maxquantity;
        SetupTokenButton(staticCharacter);
    }

    public void SetupAsQCHero(GSCharacter staticCharacter, int minquantity, int maxquantity)
    {
        m_RewardCategory = (int)ItemCategory.PlayableCharacter;
        heroPortrait.gameObject.SetActive(true);
        heroPortrait.InitializeStaticCharacter(staticCharacter);
        quantityText.text = minquantity + "-" + maxquantity;
        SetupHeroButton(staticCharacter);
    }

    public void SetupAsQCPet(Pet pet, int minquantity, int maxquantity)
    {
        m_RewardCategory = (int)ItemCategory.SpiritPet;
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(pet.image, false);
        quantityText.text = minquantity + "-" + maxquantity;
        if (m_Tooltip != null)
        {
            // This range variant skips the item lookup. The tooltip shows localizedRarity, and the
            // name has a trailing space.
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image, null);
        }
    }

    public void SetupAsQCGSPet(GSPet pet, int minquantity, int maxquantity)
    {
        m_RewardCategory = (int)ItemCategory.SpiritPet;
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(pet.image, false);
        quantityText.text = minquantity + "-" + maxquantity;
        quantityText.color = pet.rarityColor;
        if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image, null);
        }
    }

    /// <summary>
    /// Looks up the Button on this same GameObject. If one exists, a click opens the hero menu and
    /// the tooltip component is disabled. Otherwise the tooltip shows a hero card built from the
    /// display name, name, story and id.
    /// </summary>
    private void SetupHeroButton(GSCharacter character)
    {
        m_CachedHero = Character.FromCharacter(character);
        m_HeroButton = GetComponent<Button>();

        if (m_HeroButton != null)
        {
            // AddListener appends to onClick, and listeners added by earlier setup calls remain
            // attached.
            m_HeroButton.onClick.AddListener(OnHeroButtonClicked);

            if (m_Tooltip != null)
            {
                m_Tooltip.enabled = false;
            }
        }
        else if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithHeroCard(character.localizedDisplayName + " " + character.localizedName, character.localizedStory, character.id);
        }
    }

    private void SetupTokenButton(GSCharacter character)
    {
        m_CachedHero = Character.FromCharacter(character);
        m_HeroButton = GetComponent<Button>();

        if (m_HeroButton != null)
        {
            m_HeroButton.onClick.AddListener(OnHeroTokenClicked);

            if (m_Tooltip != null)
            {
                m_Tooltip.enabled = false;
            }
        }
        else if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithHeroCard(character.localizedDisplayName + " " + character.localizedName, character.localizedStory, character.id);
        }
    }

    /// <summary>
    /// The menu is configured inside the open callback using m_CachedHero as it is when the menu
    /// opens. The true flag sets up the menu for a hero token.
    /// </summary>
    private void OnHeroTokenClicked()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => 
            {
                menu.Setup(m_CachedHero, true);
            });
        }
    }

    /// <summary>
    /// Same as the token click but passes false, which is the flag used for a whole hero.
    /// </summary>
    private void OnHeroButtonClicked()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu =>
            {
                menu.Setup(m_CachedHero, false);
            });
        }
    }
}
