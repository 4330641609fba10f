/*
 * Popup shown when the player lacks coins for something that costs a given amount. Setup works out
 * the coin shortfall and its crown price into m_MissingCoins and m_CrownCost, and ButtonBuyCoins
 * reuses both values, so Setup has to run first. Buying sends a server request whose callback
 * plays a sound on success and closes the menu. ButtonShop closes the menu and opens the coin
 * section of the shop.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public partial class menu_OutOfCoins : GameMenu, IGameMenu
{
    #region Properties
    private static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per coin";
    #endregion

    #region Methods
    public void Setup(int amount)
    {
        // Determine the amount of coins left we need
        m_MissingCoins = amount - (int)CurrencyManager.getCurrency(LocalUser.CurrencyEnum.coins);

        LocUtil.LocalizeAndAssignText(m_MessageText, "TXT_SCRIPTS_OutOfCurrency_CoinsMessage", ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources), GameUtil.FormatNumber(m_MissingCoins));

        // Determine the cost to buy that number of coins
        m_CrownCost = Mathf.CeilToInt(m_MissingCoins * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
        m_CrownCostText.text = GameUtil.FormatNumber(m_CrownCost);
        // White when the player can pay the crown price, otherwise the out-of-resources color.
        m_CrownCostText.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost) ? Color.white : ColorConstants.outOfResources;
    }

    public void ButtonBuyCoins()
    {
        // If we dont have enough, close window
        if(!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost, true))
        {
            CloseMenu();
            return;
        }
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // The loading indicator stays up until OnCoinsPurchased hides it, whether or not the
        // purchase succeeded.
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
        ServerManager.Instance.SendMSG_buyCoins(m_MissingCoins, OnCoinsPurchased);
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();

        // Go to shop
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.coins);
    }
    #endregion

    #region Callbacks
    private void OnCoinsPurchased(ServerObjects.ServerObj_Response response)
    {
        // Play Sound
        if (response != null && response.success)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_rewards_scoop");
        }

        // Close Menu
        CloseMenu();
        Singleton<LoadingManager>.Instance.HideSmallLoad();
    }
    #endregion

    #region Popup Management
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {

        }
    }
    #endregion
}
