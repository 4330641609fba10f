/*
 * Renders one feature shop slot: the cost, currency icon and quantity, a limit banner coloured by
 * VIP and event status, and a picture chosen by item category, then greys out and recolours the
 * slot from the remaining purchases and affordability. Setup stores the slot data and click
 * callback. Setup and RefreshState both run SetupState for the fixed presentation and then
 * UpdateState for the purchase-dependent look. Awake wires the three buttons and subscribes to the
 * static FeatureShopManager.OnPurchase event, so a purchase in any slot refreshes every live slot
 * that has data. The VIP button picks one of five tooltips from three flags, and the tier helpers
 * compute the tier numbers those tooltips show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_FeatureShopSlot : MonoBehaviour
{
    void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
        m_VipButton.onClick.AddListener(OnVipButtonClicked);
        m_CurrencyButton.onClick.AddListener(OnCurrencyButtonClicked);
        
        // A static event holds a reference to this component, so the removal in OnDestroy must
        // stay paired with this line or purchases would call into destroyed slots.
        FeatureShopManager.OnPurchase += OnPurchase;
    }

    void OnDestroy()
    {
        FeatureShopManager.OnPurchase -= OnPurchase;
    }

    /// <summary>
    /// Until this runs m_SlotData is null, and OnPurchase ignores purchases for that reason.
    /// </summary>
    public void Setup(FeatureShopSlotData slotData, System.Action<FeatureShopSlotData> onClick)
    {
        m_SlotData = slotData;
        m_OnClickCallback = onClick;

        SetupState();
        UpdateState();
    }

    public void RefreshState()
    {
        SetupState();
        UpdateState();
    }

    void SetupState()
    {
        // With a missing shop item the labels and images keep their previous content, but Setup
        // and RefreshState still call UpdateState afterwards.
        if (m_SlotData.ShopItem == null)
        {
            Debug.LogErrorFormat("ShopItem in slot {0} with ID '{1}' does not exist.", m_SlotData.SlotIndex, m_SlotData.ShopItemID);
            return;
        }

        m_CostText.text = m_SlotData.ShopItem.ShopCurrencyCost.ToString();
        m_CurrencyImage.SetSprite(m_SlotData.ShopItem.Shop.CurrencyItem.img, false);
        // For units the player already owns, SetupAsOwnedHero overwrites this text with a crafting
        // range, so SetupImage must run after this line.
        m_QuantityText.text = m_SlotData.ShopItem.GetQuantityString();

        SetupVipBanner();
        SetupImage();
    }

    void SetupVipBanner()
    {
        // There are three cases. If the limit depends on VIP, the banner is turquoise with the
        // active icon when the VIP limit applies or the item is event-only, and red with the
        // inactive icon otherwise. An event-only item without a VIP limit is always turquoise and
        // active. Everything else is red with both icons hidden.
        if (m_SlotData.IsLimitAffectedByVip())
        {
            bool active = m_SlotData.IsVipLimitActive() || m_SlotData.IsEventOnlyCharacter();
            m_LimitBannerImage.color = active ? ColorConstants.VipTurquoise : ColorConstants.bannerRed;
            m_VipActiveIcon.SetActive(active);
            m_VipInactiveIcon.SetActive(!active);
        }
        else if (m_SlotData.IsEventOnlyCharacter())
        {
            m_LimitBannerImage.color = ColorConstants.VipTurquoise;
            m_VipActiveIcon.SetActive(true);
            m_VipInactiveIcon.SetActive(false);
        }
        else
        {
            m_LimitBannerImage.color = ColorConstants.bannerRed;
            m_VipActiveIcon.SetActive(false);
            m_VipInactiveIcon.SetActive(false);
        }
    }

    void SetupImage()
    {
        // Each branch activates exactly one of the three displays (item image, character portrait,
        // hero piece container) and hides the other two.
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

    void SetupItemImage()
    {
        m_ItemImage.gameObject.SetActive(true);
        m_CharacterPortrait.gameObject.SetActive(false);
        m_HeroPieceContainer.SetActive(false);
        m_ItemImage.SetSprite(m_SlotData.ShopItem.GetImage(), false);
    }

    void SetupHeroImage()
    {
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(true);
        m_HeroPieceContainer.SetActive(false);

        // The first attribute's val1 is treated as the character class ID. With no attributes the
        // portrait stays active but is not initialised.
        List<GSItemAttributes> attributes = DB.ItemDB.GetItemAttributes(m_SlotData.ShopItem.GetSingleItemID());
        if (attributes.Count == 0)
        {
            return;
        }

        GSCharacter gsCharacter = GSCharacter.ByClassID(attributes[0].val1);
        Character character = BlitzHelper.currentUser.GetUnitByClassID(gsCharacter.classID);

        // A unit the player already owns is shown through the hero piece view instead of the
        // static portrait.
        if (character != null)
        {
            SetupAsOwnedHero(character, attributes);
            return;
        }

        m_CharacterPortrait.InitializeStaticCharacter(gsCharacter);
    }

    /// <summary>
    /// Replaces the quantity text with the range from the crafting entries for id 2000 + classID.
    /// For classID 15 that is id 2015; a first entry with min 3 and max 3 gives "x3", and min 3
    /// with max 5 gives "x3-5". If no entries exist, the text from SetupState stays.
    /// </summary>
    void SetupAsOwnedHero(Character character, List<GSItemAttributes> attributes)
    {
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(false);
        m_HeroPieceContainer.SetActive(true);

        m_HeroPieceImage.SetSprite(character.image, false);

        for (int i = 0; i < attributes.Count; ++i)
        {
            int craftId = 2000 + character.classID;
            List<GSCraftingItem> gsCraftingItems = GSCraftingItem.ByCraftingId(craftId);

            if (gsCraftingItems != null && gsCraftingItems.Count > 0)
            {
                if (gsCraftingItems[0].min == gsCraftingItems[0].max)
                {
                    m_QuantityText.text = string.Format("x{0}", gsCraftingItems[0].min);
                }
                else
                {
                    m_QuantityText.text = string.Format("x{0}-{1}", gsCraftingItems[0].min, gsCraftingItems[0].max);
                }
            }
        }

    }

    void SetupHeroPieceImage()
    {
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(false);
        m_HeroPieceContainer.SetActive(true);

        // For pieces, the item's single ID is used as the token ID that identifies the character.
        GSCharacter gsCharacter = GSCharacter.ByTokenID(m_SlotData.ShopItem.GetSingleItemID());

        m_HeroPieceImage.SetSprite(gsCharacter.image, false);
    }

    /// <summary>
    /// The slot is greyed out when the remaining count is zero or less, the cost turns red when the
    /// player can't afford it, and the limit line shows the remaining count.
    /// </summary>
    void UpdateState()
    {
        int remainingCount = m_SlotData.GetPurchasesRemaining();
        int maxCount = m_SlotData.GetPurchaseLimit();
        bool canPurchase = remainingCount > 0;
        bool canAfford = m_SlotData.CanAffordPurchase();

        for (int i = 0; i < m_GreyscaleTargets.Length; ++i)
        {
            // Null entries in the target array are skipped, so unassigned slots in the inspector
            // don't throw.
            if (m_GreyscaleTargets[i] == null) continue;

            UIDesaturater.SetDesaturated(m_GreyscaleTargets[i], !canPurchase);
        }

        m_CostText.color = canAfford ? Color.white : ColorConstants.invalidRed;

        m_ItemLimitText.text = LocUtil.Localize("TXT_UI_FeatureShop_ItemLimit", remainingCount);
    }

    void OnButtonClicked()
    {
        // Without a callback from Setup the click does nothing.
        m_OnClickCallback?.Invoke(m_SlotData);
    }
    
    void OnVipButtonClicked()
    {
        if (m_SlotData.ShopItem == null)
        {
            return;
        }

        bool isVipLimitActive = m_SlotData.IsVipLimitActive();
        bool isLimitAffectedByVip = m_SlotData.IsLimitAffectedByVip();
        bool isEventOnlyCharacter = m_SlotData.IsEventOnlyCharacter();

        // The order of checks matters: the combined cases come first, so an event-only item whose
        // VIP limit is active gets the combined tooltip, not the event-only one. If no flag is
        // set, no tooltip opens.
        if (isVipLimitActive && isEventOnlyCharacter)
        {
            OpenVipLimitActiveAndEventCharacterTooltip();
        }
        else if (isLimitAffectedByVip && isEventOnlyCharacter)
        {
            OpenVipLimitInactiveAndEventCharacterTooltip();
        }
        else if (isEventOnlyCharacter)
        {
            OpenEventCharacterTooltip();
        }
        else if (isVipLimitActive)
        {
            OpenVipLimitActiveTooltip();
        }
        else if (isLimitAffectedByVip)
        {
            OpenVipLimitInactiveTooltip();
        }
    }
    
    void OpenVipLimitActiveAndEventCharacterTooltip()
    {
        int weightTierIndex = GetVipEventCharacterTierIndex();
        int limitTierIndex = GetVipLimitActiveTierIndex();

        // A tier of 0 means the helper found no matching VIP data, so no tooltip is opened rather
        // than one showing tier 0.
        if (weightTierIndex <= 0 || limitTierIndex <= 0)
        {
            return;
        }
        
        GSTooltip toolTip = new GSTooltip()
        {
            localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_Vip_ShopEventHeroLimitActive"),
            localizedInfoText = LocUtil.Localize("Data_GSTooltip_infoText_Vip_ShopEventHeroLimitActive", weightTierIndex, limitTierIndex)
        };

        Tooltip.Get().OpenTooltip(toolTip);
    }
    
    void OpenVipLimitInactiveAndEventCharacterTooltip()
    {
        int weightTierIndex = GetVipEventCharacterTierIndex();
        int limitTierIndex = GetVipLimitInactiveTierIndex();
        
        if (weightTierIndex <= 0 || limitTierIndex <= 0)
        {
            return;
        }
        
        GSTooltip toolTip = new GSTooltip()
        {
            localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_Vip_ShopEventHeroLimitInactive"),
            localizedInfoText = LocUtil.Localize("Data_GSTooltip_infoText_Vip_ShopEventHeroLimitInactive", weightTierIndex, limitTierIndex)
        };
        
        Tooltip.Get().OpenTooltip(toolTip);
    }
    
    void OpenEventCharacterTooltip()
    {
        int tierIndex = GetVipEventCharacterTierIndex();

        if (tierIndex <= 0)
        {
            return;
        }

        GSTooltip toolTip = new GSTooltip()
        {
            localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_Vip_ShopEventHero"),
            localizedInfoText = LocUtil.Localize("Data_GSTooltip_infoText_Vip_ShopEventHero", tierIndex)
        };
        
        Tooltip.Get().OpenTooltip(toolTip);
    }
    
    void OpenVipLimitActiveTooltip()
    {
        int tierIndex = GetVipLimitActiveTierIndex();
        if (tierIndex <= 0) return;

        GSTooltip toolTip = new GSTooltip()
        {
            localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_Vip_ShopItemLimitActive"),
            localizedInfoText = LocUtil.Localize("Data_GSTooltip_infoText_Vip_ShopItemLimitActive", tierIndex)
        };
        
        Tooltip.Get().OpenTooltip(toolTip);
    }

    void OpenVipLimitInactiveTooltip()
    {
        int tierIndex = GetVipLimitInactiveTierIndex();
        if (tierIndex <= 0) return;
        
        GSTooltip toolTip = new GSTooltip()
        {
            localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_Vip_ShopItemLimitInactive"),
            localizedInfoText = LocUtil.Localize("Data_GSTooltip_infoText_Vip_ShopItemLimitInactive", tierIndex)
        };
        
        Tooltip.Get().OpenTooltip(toolTip);
    }

    /// <summary>
    /// For each limit in the item's VIP limit group, this takes the ShopItemLimit benefit that
    /// GetHighestBenefitOfType returns for the player's current VIP points. It keeps the benefit
    /// with the largest required points and returns that benefit's tier sorted index plus one, or 0
    /// if none is found. For example, with matches needing 100 and 500 points, the 500 one wins,
    /// and a sorted index of 2 returns 3.
    /// </summary>
    int GetVipLimitActiveTierIndex()
    {
        GSVipShopItemLimit[] limits = GSVipShopItemLimit.ByGroupID(m_SlotData.ShopItem.VipLimitGroup);
        if (limits == null || limits.Length == 0)
        {
            return 0;
        }

        int vipPoints = Singleton<VipManager>.Instance.VipPoints;

        int highestRequiredPoints = 0;
        GSVipTier highestUnlockTier = null;
        
        for (int i = 0; i < limits.Length; ++i)
        {
            GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.ShopItemLimit, vipPoints, limits[i].id);
            if (benefit == null)
            {
                continue;
            }
            
            int requiredPoints = benefit.GetRequiredPoints();
            // The first benefit found is always taken. After that only strictly larger
            // requirements replace it, so on a tie the earlier limit wins.
            if (highestUnlockTier != null && requiredPoints <= highestRequiredPoints)
            {
                continue;
            }
            
            highestUnlockTier = benefit.UnlockTier;
            highestRequiredPoints = requiredPoints;
        }
        
        return highestUnlockTier == null ? 0 : highestUnlockTier.GetSortedIndex() + 1;
    }

    /// <summary>
    /// Ignores the player's points. It scans every ShopItemLimit benefit whose StringVariable
    /// equals one of the group's limit ids and keeps the one with the lowest required points. For
    /// example, with matches needing 300 and 100, the tier of the 100 benefit is returned as sorted
    /// index plus one. On a tie the first found is kept.
    /// </summary>
    int GetVipLimitInactiveTierIndex()
    {
        GSVipShopItemLimit[] limits = GSVipShopItemLimit.ByGroupID(m_SlotData.ShopItem.VipLimitGroup);
        if (limits == null || limits.Length == 0)
        {
            return 0;
        }
        
        GSVipBenefit[] benefits = GSVipBenefit.ByBenefitType(GSVipBenefit.BenefitType.ShopItemLimit);
        if (benefits == null || benefits.Length == 0)
        {
            return 0;
        }
        
        GSVipBenefit lowestBenefit = null;
        
        for (int i = 0; i < limits.Length; ++i)
        {
            for (int j = 0; j < benefits.Length; ++j)
            {
                if (limits[i].id != benefits[j].StringVariable)
                {
                    continue;
                }
                
                if (lowestBenefit != null && benefits[j].GetRequiredPoints() >= lowestBenefit.GetRequiredPoints())
                {
                    continue;
                }
                
                lowestBenefit = benefits[j];
            }
        }
        
        return lowestBenefit == null ? 0 : lowestBenefit.UnlockTier.GetSortedIndex() + 1;
    }
    
    /// <summary>
    /// Works like GetVipLimitActiveTierIndex, but over the item's VIP weight group and
    /// ShopItemWeight benefits.
    /// </summary>
    int GetVipEventCharacterTierIndex()
    {
        GSVipShopItemWeight[] weights = GSVipShopItemWeight.ByGroupID(m_SlotData.ShopItem.VipWeightGroup);
        if (weights == null || weights.Length == 0)
        {
            return 0;
        }

        int vipPoints = Singleton<VipManager>.Instance.VipPoints;

        int highestRequiredPoints = 0;
        GSVipTier highestUnlockTier = null;
        
        for (int i = 0; i < weights.Length; ++i)
        {
            GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.ShopItemWeight, vipPoints, weights[i].id);
            if (benefit == null)
            {
                continue;
            }
            
            int requiredPoints = benefit.GetRequiredPoints();
            if (highestUnlockTier != null && requiredPoints <= highestRequiredPoints)
            {
                continue;
            }
            
            highestUnlockTier = benefit.UnlockTier;
            highestRequiredPoints = requiredPoints;
        }
        
        return highestUnlockTier == null ? 0 : highestUnlockTier.GetSortedIndex() + 1;
    }

    /// <summary>
    /// The header and body come from the shop currency item's localized name and description.
    /// </summary>
    void OnCurrencyButtonClicked()
    {
        GSTooltip toolTip = new GSTooltip()
        {
            localizedHeaderText = m_SlotData.ShopItem.Shop.CurrencyItem.localizedDisplayName,
            localizedInfoText = m_SlotData.ShopItem.Shop.CurrencyItem.localizedDisplayDescription
        };
        
        Tooltip.Get().OpenTooltip(toolTip);
    }

    /// <summary>
    /// The purchased slot is not compared with this one, so every slot that has had Setup refreshes
    /// on any purchase.
    /// </summary>
    void OnPurchase(FeatureShopSlotData slotData)
    {
        if (m_SlotData == null)
        {
            return;
        }
        
        RefreshState();
    }
}
