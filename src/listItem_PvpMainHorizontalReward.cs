/*
 * Displays one reward in a horizontal strip, choosing a hero portrait, hero-piece image, pet image
 * or generic sprite from the item's category and writing either an "xN" quantity or a "min-max"
 * range. SetupWithItem and SetupWithQCItem dispatch by category; the SetupAs methods fill the
 * matching visuals, record the category in m_RewardCategory and set the tooltip. Hero and
 * hero-piece setups cache a Character and, when the object carries a Button, route clicks to the
 * hero info menu instead of showing a tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Core;
using System.Linq;

public class listItem_PvpMainHorizontalReward : MonoBehaviour
{  
    public GameObject heroPieceParent;
    public SpriteSwapper heroPieceImage;
    
    public SpriteSwapper rewardImage;
    public SimpleCharacterPortrait heroPortrait;
    public Text quantityText;

    public TooltipButton m_Tooltip;
    public GameObject m_Background;

    protected GSItem m_Item;
    private Button m_HeroButton;

    /// <summary>
    /// Hero built by the last hero or token setup; the click handlers pass it to the hero info
    /// menu.
    /// </summary>
    private Character m_CachedHero;

    public GameObject m_BonusRewardsBanner;

    /// <summary>
    /// Category of the last reward set up: hero, hero-piece and pet setups write 3, 11 and 12,
    /// while generic setups copy the item's category.
    /// </summary>
    public int m_RewardCategory;

    public void SetupWithItem(GSItem item, int quantity)
    {
        // A null item leaves the display untouched.
        if (item == null)
        {
            return;
        }

        switch (item.category)
        {
            case 3:
                // A hero item's character class is read from val1 of its first attribute.
                var characterAttrs = DB.ItemDB.GetItemAttributes(item.ID);
                GSCharacter charItem = GSCharacter.ByClassID(characterAttrs.FirstOrDefault().val1);
                 
                this.SetupAsHero(charItem, quantity);
                break;
            case 11:
                this.SetupAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity);
                break;
            // Currency shows its sprite and amount from ItemDB; the quantity argument is not used.
            case 10:
                this.SetupAsGeneric(DB.ItemDB.CurrencySpritePath(item.ID), DB.ItemDB.CurrencyAmount(item.ID), item);
                break;
            // Pets always show quantity 1, whatever quantity was passed.
            case 12:
                var pet = GSPet.ByItemID(item.ID);
                this.SetupAsGSPet(pet, 1);
                break;
            case 19:
                // Category 19 uses the fixed "xp_v1" sprite with the given quantity.
                this.SetupAsGeneric("xp_v1", quantity, item); 
                break;
            default:
                // Other items use their own image name, or an empty string when img is null.
                this.SetupAsGeneric(item.img != null ? item.img : string.Empty, quantity, item);
                break;
        }
    }

    public void SetupWithQCItem(GSItem item, int minquantity, int maxquantity)
    {
        if (item == null)
        {
            return;
        }

        // Equal bounds are shown as a single quantity, e.g. 3 and 3 gives "x3" rather than "3-3".
        if(minquantity == maxquantity)
        {
            this.SetupWithItem(item, minquantity);
            return;
        }

        // Same category dispatch as SetupWithItem, except currency shows the range instead of its
        // DB amount.
        switch (item.category)
        {
            case 3:
                var characterAttrs = DB.ItemDB.GetItemAttributes(item.ID);
                GSCharacter charItem = GSCharacter.ByClassID(characterAttrs.FirstOrDefault().val1);

                this.SetupAsQCHero(charItem, minquantity, maxquantity);
                break;
            case 11:
                this.SetupAsQCHeroPiece(GSCharacter.ByTokenID(item.ID), minquantity, maxquantity);
                break;
            case 10:
                this.SetupAsQCGeneric(DB.ItemDB.CurrencySpritePath(item.ID), minquantity, maxquantity, item);
                break;
            case 12:
                var pet = GSPet.ByItemID(item.ID);
                this.SetupAsQCGSPet(pet, minquantity, maxquantity);
                break;
            case 19:
                this.SetupAsQCGeneric("xp_v1", minquantity, maxquantity, item);
                break;
            default:
                this.SetupAsQCGeneric(item.img != null ? item.img : string.Empty, minquantity, maxquantity, item);
                break;
        }
    }

    public void SetupAsGeneric(string spriteName, int quantity, GSItem item)
    {
        this.m_Item = item;
        m_RewardCategory = m_Item.category;

        this.rewardImage.gameObject.SetActive(true);
        this.rewardImage.SetSprite(spriteName);
        this.quantityText.text = "x" + quantity;

        if(this.m_Tooltip != null && this.m_Item != null)
        {
            // Categories that need a key tooltip get SetCustomTooltipForKey and return early; all
            // others get the image tooltip.
            if(TooltipButton.RequiresCustomKeyTooltip(item.category))
            {
                m_Tooltip.SetCustomTooltipForKey(this.m_Item.ID, this.m_Item.localizedDisplayName, this.m_Item.localizedDisplayDescription, this.m_Item.img);
                return;
            }

            m_Tooltip.SetCustomTooltipWithImage(this.m_Item.localizedDisplayName, this.m_Item.localizedDisplayDescription, this.m_Item.img);
        }
    }

    public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        m_RewardCategory = 11;
        this.heroPieceParent.SetActive(true);
        this.heroPieceImage.SetSprite(staticCharacter.image);
        this.quantityText.text = "x" + quantity;
        this.SetupTokenButton(staticCharacter);
    }

    public void SetupAsHero(GSCharacter staticCharacter, int quantity)
    {
        m_RewardCategory = 3;
        this.heroPortrait.gameObject.SetActive(true);
        this.heroPortrait.InitializeStaticCharacter(staticCharacter);
        this.quantityText.text = "x" + quantity;
        this.SetupHeroButton(staticCharacter);
    }

    public void SetupAsPet(Pet pet, int quantity)
    {
        m_RewardCategory = 12;
        this.rewardImage.gameObject.SetActive(true);
        this.rewardImage.SetSprite(pet.image);
        this.quantityText.text = "x" + quantity;

        // The tooltip description uses the item's localized description when the pet's item exists
        // in ItemDB, otherwise the pet's rarity.
        var petRarity = pet.localizedRarity;
        var itemData = DB.ItemDB.GetItem(pet.itemID);
        if (itemData != null)
            petRarity = itemData.localizedDisplayDescription; 

        if(this.m_Tooltip != null)
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, petRarity, pet.image);
    }

    public void SetupAsGSPet(GSPet pet, int quantity)
    {
        m_RewardCategory = 12;
        this.rewardImage.gameObject.SetActive(true);
        this.rewardImage.SetSprite(pet.image);
        this.quantityText.text = "x" + quantity;
        // The quantity text takes the pet's rarity colour.
        this.quantityText.color = pet.rarityColor;

        var petRarity = pet.localizedRarity;
        var itemData = DB.ItemDB.GetItem(pet.itemID);
        if (itemData != null)
            petRarity = itemData.localizedDisplayDescription;

        if (this.m_Tooltip != null)
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, petRarity, pet.image);
    }

    public void SetupAsQCGeneric(string spriteName, int minquantity, int maxquantity, GSItem item)
    {
        this.m_Item = item;
        m_RewardCategory = m_Item.category;

        this.rewardImage.gameObject.SetActive(true);
        this.rewardImage.SetSprite(spriteName);
        // The range is written as min-max, e.g. 2 and 5 gives "2-5".
        this.quantityText.text = minquantity + "-" + maxquantity;

        if (this.m_Tooltip != null && this.m_Item != null)
        {
            if (TooltipButton.RequiresCustomKeyTooltip(item.category))
            {
                m_Tooltip.SetCustomTooltipForKey(this.m_Item.ID, this.m_Item.localizedDisplayName, this.m_Item.localizedDisplayDescription, this.m_Item.img);
                return;
            }

            m_Tooltip.SetCustomTooltipWithImage(this.m_Item.localizedDisplayName, this.m_Item.localizedDisplayDescription, this.m_Item.img);
        }

    }

    public void SetupAsQCHeroPiece(GSCharacter staticCharacter, int minquantity, int maxquantity)
    {
        m_RewardCategory = 11;
        this.heroPieceParent.SetActive(true);
        this.heroPieceImage.SetSprite(staticCharacter.image);
        this.quantityText.text = minquantity + "-" + maxquantity;
        this.SetupTokenButton(staticCharacter);
    }

    public void SetupAsQCHero(GSCharacter staticCharacter, int minquantity, int maxquantity)
    {
        m_RewardCategory = 3;
        this.heroPortrait.gameObject.SetActive(true);
        this.heroPortrait.InitializeStaticCharacter(staticCharacter);
        this.quantityText.text = minquantity + "-" + maxquantity;
        this.SetupHeroButton(staticCharacter);
    }

    public void SetupAsQCPet(Pet pet, int minquantity, int maxquantity)
    {
        m_RewardCategory = 12;
        this.rewardImage.gameObject.SetActive(true);
        this.rewardImage.SetSprite(pet.image);
        this.quantityText.text = minquantity + "-" + maxquantity;

        // The range pet variants always describe the pet by its rarity, without the ItemDB lookup.
        if (this.m_Tooltip != null)
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image);
    }

    public void SetupAsQCGSPet(GSPet pet, int minquantity, int maxquantity)
    {
        m_RewardCategory = 12;
        this.rewardImage.gameObject.SetActive(true);
        this.rewardImage.SetSprite(pet.image);
        this.quantityText.text = minquantity + "-" + maxquantity;
        this.quantityText.color = pet.rarityColor;

        if (this.m_Tooltip != null)
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image);
    }

    /// <summary>
    /// With a Button on this object, clicks open the hero menu and the tooltip is disabled; without
    /// one, the tooltip shows the hero card titled by display name and name.
    /// </summary>
    private void SetupHeroButton(GSCharacter character)
    {
        m_CachedHero = Character.FromCharacter(character);
        m_HeroButton = GetComponent<Button>();

        if(m_HeroButton != null)
        {
            this.m_HeroButton.onClick.AddListener(this.OnHeroButtonClicked);
            if(this.m_Tooltip != null)
            {
                this.m_Tooltip.enabled = false;
            }
        }
        else if (this.m_Tooltip != null)
        {
            this.m_Tooltip.SetCustomTooltipWithHeroCard(character.localizedDisplayName + " " + character.localizedName, character.localizedStory, character.id);
        }
    }

    /// <summary>
    /// Same as SetupHeroButton, but clicks are routed to OnHeroTokenClicked.
    /// </summary>
    private void SetupTokenButton(GSCharacter character)
    {
        m_CachedHero = Character.FromCharacter(character);
        m_HeroButton = GetComponent<Button>();

        if (m_HeroButton != null)
        {
            this.m_HeroButton.onClick.AddListener(this.OnHeroTokenClicked);
            if (this.m_Tooltip != null)
            {
                this.m_Tooltip.enabled = false;
            }
        }
        else if (this.m_Tooltip != null)
        {
            this.m_Tooltip.SetCustomTooltipWithHeroCard(character.localizedDisplayName + " " + character.localizedName, character.localizedStory, character.id);
        }
    }

    /// <summary>
    /// Both click handlers open Menu_HeroInfo with the cached hero and differ only in the flag
    /// given to Setup, true here and false for hero rewards; nothing opens when
    /// VillageManager.Instance is null.
    /// </summary>
    private void OnHeroTokenClicked()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.Setup(m_CachedHero, true);
            });
        }
    }

    private void OnHeroButtonClicked()
    {
        if(VillageManager.Instance != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.Setup(m_CachedHero, false);
            });
        }
    }
}
