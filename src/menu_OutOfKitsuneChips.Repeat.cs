/*
 * Popup for buying missing kitsune chips with crowns, where the chips held are read as quick-loot
 * stamina. Setup stores the required total, and Update derives the shortfall and its crown price
 * from the current balance and the configured rate. The buy button recomputes both before checking
 * the price, then sends a purchase request whose callback closes the menu. It sends no request if
 * nothing is missing or the crowns are insufficient.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public partial class menu_OutOfKitsuneChips : GameMenu, IGameMenu
{
    #region Properties
    private static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per kitsune chip";
    #endregion

    #region Methods
    public void Setup(int amount)
    {
        m_RequiredKitsuneChips = amount;
        Update();
    }

    public void Setup()
    {
        // With zero required, the shortfall is zero or negative, so ButtonBuyKitsuneChips never
        // sends a purchase.
        m_RequiredKitsuneChips = 0;
        Update();
    }


    public void ButtonBuyKitsuneChips()
    {
        Update();
        if (m_MissingKitsuneChips > 0 && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost, true))
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
            ServerManager.Instance.SendMSG_buyKitsuneChips(m_MissingKitsuneChips, OnKistuneChipsPurchased);
        }
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();
    }
    #endregion

    #region Callbacks
    private void OnKistuneChipsPurchased(ServerObjects.ServerObj_Response response)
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

    #region Internal
    private void Update()
    {
        m_MessageText.text = ScriptLocalization.TXT_SCRIPTS_OutOfCurrency_KitsuneMessage;
        m_MissingKitsuneChips = m_RequiredKitsuneChips - (int)Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
        // Example: 10 required, 4 held and a rate of 2.5 give 6 missing chips costing 15 crowns;
        // CeilToInt rounds any fraction up.
        m_CrownCost = Mathf.CeilToInt(m_MissingKitsuneChips * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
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
