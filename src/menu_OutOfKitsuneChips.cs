/*
 * Offers to buy missing kitsune chips with crowns. Setup stores the required chip count and
 * recomputes the message, the missing chips and the crown cost. The buy button recomputes, checks
 * the crown balance and sends the purchase with a loading indicator shown. The server callback
 * closes the menu and hides the indicator.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class menu_OutOfKitsuneChips : GameMenu, IGameMenu
{
    public Text m_MessageText;
    private static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per kitsune chip";
    private int m_RequiredKitsuneChips;
    private int m_MissingKitsuneChips;
    private int m_CrownCost;
 
    public void Setup(int amount)
    {
        this.m_RequiredKitsuneChips = amount;
        this.Update();
    }

    /// <summary>
    /// With zero required, the missing count is the negative of current stamina, so buying is
    /// skipped.
    /// </summary>
    public void Setup()
    {
        this.m_RequiredKitsuneChips = 0;
        this.Update();
    }
    
    public void ButtonBuyKitsuneChips()
    {
        // Recomputes first so the purchase uses the stamina held at click time.
        this.Update();
        if ((this.m_MissingKitsuneChips > 0) && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, this.m_CrownCost, true))
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
            ServerManager.Instance.SendMSG_buyKitsuneChips(this.m_MissingKitsuneChips, new Action<ServerObjects.ServerObj_Response>(this.OnKistuneChipsPurchased));
        }
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.CloseMenu();
    }
    
    private void OnKistuneChipsPurchased(ServerObjects.ServerObj_Response response)
    {
        // Success only adds a sound, and the menu closes either way.
        if ((response != null) && response.success)
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_rewards_scoop", false);
        this.CloseMenu();
        Singleton<LoadingManager>.Instance.HideSmallLoad(null);
    }

    private void Update()
    {
        this.m_MessageText.text = ScriptLocalization.TXT_SCRIPTS_OutOfCurrency_KitsuneMessage;
        // Can go negative, e.g. 5 required minus 8 held gives -3.
        this.m_MissingKitsuneChips = this.m_RequiredKitsuneChips - (int) Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
        // Rounds up, e.g. 3 missing at 2.5 per chip gives 7.5, so 8 crowns.
        this.m_CrownCost = Mathf.CeilToInt((float) this.m_MissingKitsuneChips * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
