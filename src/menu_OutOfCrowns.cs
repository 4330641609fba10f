/*
 * Popup shown when the player lacks crowns. It reports the shortfall against the requested amount
 * and can send the player to the gold section of the currency shop.
 */
using UnityEngine;
using I2.Loc;

public partial class menu_OutOfCrowns : GameMenu, IGameMenu
{
    #region Properties
    #endregion

    #region Methods
    public void Setup(int amount)
    {
        // Example: an amount of 50 with 30 crowns held gives 20 missing crowns in the message.
        m_MissingCrowns = amount - (int)CurrencyManager.getCurrency(LocalUser.CurrencyEnum.crowns);

        LocUtil.LocalizeAndAssignText(m_MessageText, "TXT_SCRIPTS_OutOfCurrency_CrownsMessage", ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources), GameUtil.FormatNumber(m_MissingCrowns));
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();

        // Go to shop
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.gold);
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
