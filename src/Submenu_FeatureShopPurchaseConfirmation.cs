/*
 * Popup that shows one feature-shop slot before it is bought. Setup fills in name, description,
 * cost and currency icon, picks an image style from the item's category, greys the buy button when
 * the slot is sold out or unaffordable, shows an info button only when the item contains a summon
 * key, and opens the menu. A buy tap rechecks the limit and affordability, disables the button and
 * asks FeatureShopManager to buy; a successful response opens the reward sequence, calls the
 * owner's callback and closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class submenu_FeatureShopPurchaseConfirmation : GameMenu
{
    [SerializeField] private RawImageLoader m_ItemImage;
    [SerializeField] private CharacterPortraitDisplay m_CharacterPortrait;
    [Space(10)]
    [SerializeField] private GameObject m_HeroPieceContainer;
    [SerializeField] private RawImageLoader m_HeroPieceImage;
    [Space(10)]
    [SerializeField] private Text m_ItemNameText;
    [SerializeField] private Text m_DescriptionText;
    [Space(10)]
    [SerializeField] private Button m_InfoButton;
    [Space(10)]
    [SerializeField] private Text m_CostText;
    [SerializeField] private RawImageLoader m_CostImage;
    [SerializeField] private Button m_PurchaseButton;

    // Summons key
    [SerializeField] private Submenu_HeroShopSummonsKeyInfo m_PotentialSummonsMenu;

    private FeatureShopSlotData m_SlotData;
    /// <summary>
    /// Set only when the item contains a summon key; read by the info button.
    /// </summary>
    private GSItem m_SummonKeyItem;
    private Action m_OnPurchaseCallback;

    #region Init

    private void Awake()
    {
        m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
        m_PurchaseButton.onClick.AddListener(OnPurchaseButtonClicked);
    }

    #endregion

    #region Setup Methods

    public void Setup(FeatureShopSlotData slotData, Action onPurchase)
    {
        m_SlotData = slotData;
        m_OnPurchaseCallback = onPurchase;

        m_ItemNameText.text = m_SlotData.ShopItem.GetLocalizedName();
        m_DescriptionText.text = m_SlotData.ShopItem.GetLocalizedDescription();
        m_CostText.text = m_SlotData.ShopItem.ShopCurrencyCost.ToString();
        m_CostImage.SetSprite(m_SlotData.ShopItem.Shop.CurrencyItem.img);

        SetupImage();
        UpdatePurchaseButtonState();
        SetupInfoButtonAndSummonsMenu();

        OpenMenu();
    }

    private void SetupImage()
    {
        // Units and unit pieces get character art; any other category uses the item's own image.
        switch (m_SlotData.ShopItem.GetItemCategory())
        {
            case ItemCategory.Unit:
                SetupHeroImage();
                break;
            case ItemCategory.UnitPiece:
                SetupHeroPieceImage();
                break;
            default:
                SetupItemImage();
                break;
        }
    }

    private void SetupItemImage()
    {
        m_ItemImage.gameObject.SetActive(true);
        m_CharacterPortrait.gameObject.SetActive(false);
        m_HeroPieceContainer.SetActive(false);

        m_ItemImage.SetSprite(m_SlotData.ShopItem.GetImage());
    }

    private void SetupHeroImage()
    {
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(true);
        m_HeroPieceContainer.SetActive(false);

        // The first attribute's val1 is read as the hero class ID; with no attributes the method
        // returns with the portrait shown but not set up for this item.
        List<GSItemAttributes> attributes = DB.ItemDB.GetItemAttributes(m_SlotData.ShopItem.GetSingleItemID());
        if (attributes.Count == 0)
            return;

        GSCharacter rewardHero = GSCharacter.ByClassID(attributes[0].val1);
        Character usersHero = BlitzHelper.currentUser.GetUnitByClassID(rewardHero.classID);

        // A hero the player already owns is shown in the hero-piece frame with the owned
        // character's image instead of the portrait.
        if (usersHero != null)
        {
            SetupAsOwnedHero(usersHero, attributes);
        }
        else
        {
            m_CharacterPortrait.InitializeStaticCharacter(rewardHero);
        }
    }

    private void SetupAsOwnedHero(Character character, List<GSItemAttributes> attributes)
    {
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(false);
        m_HeroPieceContainer.SetActive(true);

        m_HeroPieceImage.SetSprite(character.image);
    }

    private void SetupHeroPieceImage()
    {
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(false);
        m_HeroPieceContainer.SetActive(true);

        // The item ID is looked up as a character token ID to find the image for the piece.
        GSCharacter gSCharacter = GSCharacter.ByTokenID(m_SlotData.ShopItem.GetSingleItemID());

        m_HeroPieceImage.SetSprite(gSCharacter.image);
    }

    private void SetupInfoButtonAndSummonsMenu()
    {
        // Only the first summon key found is used for the info menu.
        List<GSItem> summonsKeyItem = m_SlotData.ShopItem.GetItemsOfCategory(ItemCategory.SummonKey);
        if (summonsKeyItem.Count > 0)
        {
            m_SummonKeyItem = summonsKeyItem[0];
            m_InfoButton.gameObject.SetActive(true);
        }
        else
        {
            m_InfoButton.gameObject.SetActive(false);
        }
    }

    private void UpdatePurchaseButtonState()
    {
        bool canPurchase = m_SlotData.GetPurchasesRemaining() > 0;
        bool canAfford = m_SlotData.CanAffordPurchase();

        // The button is only greyed, not disabled, so taps still reach OnPurchaseButtonClicked,
        // which repeats both checks to explain the block with a tooltip.
        UIDesaturater.SetDesaturated(m_PurchaseButton.gameObject, !canPurchase || !canAfford);
    }

    #endregion

    #region Event Methods

    private void OnInfoButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
        m_PotentialSummonsMenu.Setup(m_SlotData.ShopItem.GiveItemMpNameID, m_SummonKeyItem.localizedDisplayName);
    }

    private void OnPurchaseButtonClicked()
    {
        if (m_SlotData.GetPurchasesRemaining() == 0)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
            Tooltip.Get().OpenTooltip("FeatureShop_PurchaseLimitReached");
        }
        else if (!m_SlotData.CanAffordPurchase())
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
            Tooltip.Get().OpenTooltip("FeatureShop_CantAffordPurchase");
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            // Disabled while the request is pending to stop a second purchase; OnPurchase enables
            // it again whatever the response.
            m_PurchaseButton.interactable = false;
            Singleton<FeatureShopManager>.Instance.PurchaseItem(m_SlotData.ShopItemID, OnPurchase);
        }
    }

    private void OnPurchase(ServerObj_Response response)
    {
        m_PurchaseButton.interactable = true;
        // A null or failed response leaves the popup open and skips the reward screen and
        // callback.
        if (response == null || !response.success)
            return;

        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
        {
            menu.Setup(response, RewardSequenceScreen.Skintype.Events, null, null, false);
        });

        if (m_OnPurchaseCallback != null)
        {
            // The shop menu's callback redraws the bought slot's cell.
            m_OnPurchaseCallback();
        }

        CloseMenu();
    }

    #endregion
}
