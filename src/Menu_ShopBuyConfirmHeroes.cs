/*
 * Drives the dialog for buying a hero token from the daily deal. Setup stores the deal, resets the
 * rank bar and draws the portrait, rarity gem and affinity frame. UpdateValues works out the
 * remaining daily quantity and the coin cost from the rarity tables, and caches m_rarityData and
 * m_userCanAfford. ButtonBuyConfirm and CurrencyChanged then read those cached values. When
 * UpdateValues is called with postPurchase true, it also plays the purchase effects and sends an
 * analytics event.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DG.Tweening;

public partial class menu_ShopBuyConfirmHeroes : GameMenu, IGameMenu
{
    public menu_ShopBuyConfirmHeroes() {
    }

    public void Setup(Shop_HeroDealItem aStoreObj, menu_Shop myParent)
    {
        ZoopAnimation.StartZoop(this.gameObject, true, null);
        this.shopParent = myParent;
        // Cleared first; UpdateValues sets the real fill right after.
        this.rankProgressBar.SetCurrentFill(0.0f);
        this.m_StoreObj = aStoreObj;
        Character aCharacter = aStoreObj.GetCharacter();

        UpdateValues(false);

        this.m_CharacterPortrait.InitializeStaticCharacter(aCharacter);
        // Rarity values start at 1, so rarity 1 maps to sprite index 0. The frame index is the
        // affinity's position in GSCharacter.affinities.
        this.m_RarityGem.sprite = m_RaritySprites[(int)aCharacter.rarity - 1];
        this.m_TokenFrame.sprite = m_AffinityTokenSprites[GSCharacter.affinities.IndexOf(aCharacter.affinity)];

        this.gameObject.SetActive(true);
    }

    public int GetSelectedClassID()
    {
        if(this.m_StoreObj != null && this.m_StoreObj.GetCharacter() != null) {
            return this.m_StoreObj.GetCharacter().classID;
        }
        return 0;
    }

    public void UpdateValues(bool postPurchase)
    {
        this.buttonBuy.interactable = true;

        this.txtItemName.text = this.m_StoreObj.LocalizedCharacterName;
        this.txtRankProgress.text = this.m_StoreObj.TokenProgressText;
        // Daily maximum for the rarity minus tokens of this class already bought today. For
        // example, maxQ 5 with 3 bought leaves 2, and 5 bought leaves 0.
        int amtAvailable = GSStoreHeroRarityDayLimit.ByRarity((int)this.m_StoreObj.GetCharacter().rarity).maxQ - BlitzHelper.currentUser.dailyShopHero.GetBoughtQ(this.m_StoreObj.GetCharacter().classID);
        this.rankProgressBar.SetCurrentFill(this.m_StoreObj.ProgressBarFill);

        RarityRate rarity = StoreRarityRate.ByRarity((int)this.m_StoreObj.GetCharacter().rarity);
        // The cost depends on both the rarity and the hero's classID.
        int nCost = rarity.Cost(this.m_StoreObj.GetCharacter().classID);

        if (postPurchase)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_newitems_herotokens");
            SpriteFlyer.CreateFlyingHeroPiece(SpriteFlyer.FlyerAnimType.HeroPieceBuyAnim, this.m_CharacterPortrait.transform, flyTarget, 1, this.m_StoreObj.GetCharacter());
            
            m_CharacterPortrait.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 1), 0.2f, 10);
            buyHeroSkeletonAnim.Play();

            string nameSuffix = this.m_StoreObj.GetCharacter().id + " token";
            // Records one token at the coin cost, filed under the deals category.
            AnalyticsManager.Instance.PurchaseMade(nameSuffix, nameSuffix, 1, rarity.Cost(this.m_StoreObj.GetCharacter().classID), "Coins", null, menu_Shop.StoreCategory.deals.ToString(), 0.0f);

        }


        this.txtAvailableQ.gameObject.SetActive(true);
        // Set on every call, then hidden below when nothing is left.
        this.txtAvailableQ.text = ScriptLocalization.TXT_SCRIPTS_Shop_HeroTokensAvailable + " <color=#01fe73> x" + amtAvailable.ToString() + " </color>";

        // Once the daily limit is reached, the count is replaced by the max-tokens text and buying
        // is disabled.
        if (amtAvailable <= 0)
        {
            this.txtAvailableQ.gameObject.SetActive(false);
            this.txtMaxTokens.gameObject.SetActive(true);
            this.buttonBuy.interactable = false;
        }
        else
        {
            this.txtMaxTokens.gameObject.SetActive(false);
        }

        this.txtRarity.text = this.m_StoreObj.RarityText;
        this.imgRarityBanner.sprite = this.imageRefRarity[(int)this.m_StoreObj.GetCharacter().rarity - 1];

        m_rarityData = rarity;
        this.txtCost.text = nCost.ToString();
        // The same resource type 2 and cost are checked again in CurrencyChanged and
        // ButtonBuyConfirm, there with the flag true.
        m_userCanAfford = BlitzHelper.currentUser.UserHasResources(2, nCost, false);
        Color toColor = Color.white;
        this.imgCurrencyType.SetSprite("UI_Eco_Coin");
        if (!m_userCanAfford)
        {
            toColor = ColorConstants.outOfResources;
            
        }
        this.txtCost.color = toColor;

        // Greying follows interactable only, so just a sold-out deal greys the button. An
        // unaffordable deal stays clickable and reaches the unaffordable branch of
        // ButtonBuyConfirm.
        UIDesaturater.SetDesaturated(this.buttonBuy.gameObject, !this.buttonBuy.interactable);
    }

    public void ButtonBuyConfirm()
    {
        if (m_rarityData != null && !m_userCanAfford)
        {
            // The result is discarded; the call is made with true, unlike the false checks
            // elsewhere.
            BlitzHelper.currentUser.UserHasResources(2, m_rarityData.Cost(this.m_StoreObj.GetCharacter().classID), true);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            // A tap during a pending server request only plays the sound.
            if (!this.shopParent.IsWaitingForServer)
            {
                this.shopParent.BuyDailyHeroConfirmed(this.m_StoreObj);
            }
        }
    }
    
    public override void CloseMenu()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        base.CloseMenu();
    }

    private void CurrencyChanged(long crownChange, long coinChange, string source)
    {
        // Returns early until UpdateValues has cached the rarity data.
        if (m_rarityData == null){return;}

        m_userCanAfford = BlitzHelper.currentUser.UserHasResources(2, m_rarityData.Cost(this.m_StoreObj.GetCharacter().classID), false);
        if (!m_userCanAfford)
        {
            this.txtCost.color = ColorConstants.outOfResources;
        }
        else
        {
            this.txtCost.color = Color.white;
        }
    }

    protected override void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += this.CurrencyChanged;

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= this.CurrencyChanged;

        base.OnDisable();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    public void OpenHeroInfoWindow()
    {
        // Opens the hero info screen for the deal's character in static mode.
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
        {
            menu.SetupFromStatic(this.m_StoreObj.GetCharacter(), true);
        });
    }
}
