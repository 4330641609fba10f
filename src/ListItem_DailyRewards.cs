/*
 * Displays one day of a daily login reward calendar in either a 30-day or a 7-day layout, both
 * held by one component. For the weekly layout, Setup first points the 30-day field references at
 * the week widgets and hides the month panel, so every later method works on whichever set is
 * active. SetValues writes the quantity, day label, icon and tooltip. SetDisplayValues then picks
 * collected, today or normal styling, and VIPBenefitCheck adds a VIP multiplier badge for currency
 * rewards. Clicking collect restyles the cell and, while the mail menu is open, asks the parent
 * menu to collect that day; DoAnim is a coroutine that plays the collected animation.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class listItem_DailyRewards : MonoBehaviour
{
    #region 30 Day Rewards
    [Header("30 Day Rewards")]
    [SerializeField] GameObject MonthPanel;
    [SerializeField] CanvasGroup canvasGroup;
    [SerializeField] RectTransform done;
    [SerializeField] Image dayBanner;
    [SerializeField] Image todayBackground;
    [SerializeField] Image normalBackground;
    [SerializeField] Text txtQ;
    [SerializeField] Text txtDay;
    [SerializeField] SpriteSwapper itemAvatar;
    [SerializeField] TooltipButton tooltip;
    [SerializeField] GameObject collectButton;
    [SerializeField] private Text m_VipMultiplier;
    [SerializeField] private Button m_VipIcon;
    #endregion
    #region Week Rewards
    [Header("7 Day Rewards")]
    [SerializeField] GameObject WeekPanel;
    [SerializeField] CanvasGroup week_CanvasGroup;
    [SerializeField] RectTransform week_Done;
    [SerializeField] Image week_DayBanner;
    [SerializeField] Image week_TodayBackground;
    [SerializeField] Image week_NormalBackground;
    [SerializeField] Text week_TxtQ;
    [SerializeField] Text week_TxtDay;
    [SerializeField] SpriteSwapper week_ItemAvatar;
    [SerializeField] TooltipButton week_Tooltip;
    [SerializeField] GameObject week_CollectButton;
    [SerializeField] private Text week_VipMultiplier;
    [SerializeField] private Button week_VipIcon;
    #endregion
    
    /// <summary>
    /// Set at the end of SetValues; while it is null, OnCollectButtonClicked skips collection.
    /// </summary>
    private menu_DailyRewards m_DailyRewardsParent;
    /// <summary>
    /// Both banner colors default to the same value, so today and normal banners look alike unless
    /// the Inspector changes one.
    /// </summary>
    [SerializeField] Color bannerColor_Normal = new Color(0.992f, 0.377f, 0.365f);
    [SerializeField] Color bannerColor_Today = new Color(0.992f, 0.377f, 0.365f);
    /// <summary>
    /// Day number given to Setup; GetDay returns it and OnCollectButtonClicked passes it to
    /// CollectRewards.
    /// </summary>
    int m_Day;

    /// <summary>
    /// Read from game properties on each access; the stored hex string is converted to a Color.
    /// </summary>
    private Color VipInactiveColor
    {
        get { return ColorConstants.FromHex(GSProperties.ByIdAsString("vip daily reward inactive color")); }
    }

    /// <summary>
    /// DoAnim handles only doneIn specially; none and nextIn both just reset the backgrounds and
    /// wait.
    /// </summary>
    public enum AnimType
    {
        none,doneIn,nextIn
    }

    /// <summary>
    /// The weekly swap must run before SetValues, because SetValues and every later call write
    /// through the swapped references. The swap is never undone, so a cell set up as weekly stays
    /// weekly.
    /// </summary>
    public void Setup(GSItem anItem, int q, int day, bool isToday, bool isCollected, bool isBonus, bool claimable, menu_DailyRewards rewardsParent, bool isWeekly)
    {
        if (isWeekly)
            SwapWeekRewardValues();

        SetValues(anItem, q, day, isToday, isCollected, isBonus, claimable, rewardsParent);
    }

    void SetValues(GSItem anItem, int q, int day, bool isToday, bool isCollected, bool isBonus, bool claimable, menu_DailyRewards rewardsParent)
    {
        // The quantity shows as, for example, "x5". The day label is the uppercased localized word
        // plus the number, and SetDisplayValues replaces it with the localized today text on the
        // current day.
        txtQ.text = "x" + q;
        LocUtil.AssignText(txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Day.ToUpper() + " " + day);
        m_Day = day;

        itemAvatar.SetSprite(ItemDB.LoadSpriteImageName(anItem.ID, true), false);

        // Items whose category needs a key tooltip get one keyed by item ID; all others get a
        // plain tooltip with the item image.
        if (TooltipButton.RequiresCustomKeyTooltip(anItem.category))
        {
            tooltip.SetCustomTooltipForKey(anItem.ID, anItem.localizedDisplayName, anItem.localizedDisplayDescription, anItem.img);
        }
        else
        {
            tooltip.SetCustomTooltipWithImage(anItem.localizedDisplayName, anItem.localizedDisplayDescription, anItem.img);
        }

        
        SetDisplayValues(isToday, isCollected, claimable);

        
        // VIP handling runs after the display state is set, because TurnOnVIPObjects reads the
        // collect button's active state set just above.
        VIPBenefitCheck(anItem);
        m_DailyRewardsParent = rewardsParent;
    }

    /// <summary>
    /// Only references are reassigned: from here on the month fields point at the 7-day widgets for
    /// the rest of this object's life, while the colors and the parent menu stay shared.
    /// </summary>
    private void SwapWeekRewardValues()
    {
        WeekPanel.SetActive(true);
        txtQ = week_TxtQ;
        txtDay = week_TxtDay;
        itemAvatar = week_ItemAvatar;
        tooltip = week_Tooltip;

        done = week_Done;
        dayBanner = week_DayBanner;
        todayBackground = week_TodayBackground;
        normalBackground = week_NormalBackground;

        dayBanner = week_DayBanner;
        canvasGroup = week_CanvasGroup;
        itemAvatar = week_ItemAvatar;
        collectButton = week_CollectButton;

        m_VipIcon = week_VipIcon;
        m_VipMultiplier = week_VipMultiplier;
        MonthPanel.SetActive(false);
    }

    /// <summary>
    /// A collected cell shows the done mark, hides the banner, drops to 0.7 alpha and fades its
    /// icon to 0.55 alpha. Only today's uncollected cell gets the today background. The collect
    /// button shows only when the day is claimable and not yet collected.
    /// </summary>
    public void SetDisplayValues(bool isToday, bool isCollected, bool claimable)
    {
        done.gameObject.SetActive(isCollected);
        dayBanner.gameObject.SetActive(!isCollected);
        todayBackground.gameObject.SetActive(isToday && !isCollected);
        // This line reads the state set on the line before it, so the two lines must stay in this
        // order.
        normalBackground.gameObject.SetActive(!todayBackground.gameObject.activeSelf);
        dayBanner.color = ((isToday) ? bannerColor_Today : bannerColor_Normal);
        canvasGroup.alpha = (isCollected ? .7f : 1);
        itemAvatar.myImg.color = (isCollected ? new Color(1, 1, 1, .55f) : Color.white);
        
        // On the current day this overrides the day label from SetValues, whether or not the
        // reward is collected.
        if (isToday)
        {
            LocUtil.AssignText(txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Today.ToUpper());
        }

        if (collectButton != null)
        {
            if (!isCollected && claimable)
            {
                collectButton.SetActive(true);
            }
            else
            {
                collectButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the collect button first. For doneIn it restyles the cell as collected today and pops
    /// the day label from 0.1 scale to 1.7 over 0.2 s, then back to 1 over 0.08 s. Every type then
    /// shows the normal background and waits 0.5 s plus one frame.
    /// </summary>
    public IEnumerator DoAnim(AnimType anim)
    {
        collectButton.SetActive(false);
        if (anim == AnimType.doneIn)
        {
            SetDisplayValues(true, true, false);
            txtDay.rectTransform.localScale = new Vector3(0.1f, 0.1f, 1);
            txtDay.rectTransform.DOScale(1.7f, 0.2f).OnComplete(() => {
                txtDay.rectTransform.DOScale(1f, 0.08f);
            });
        }
        todayBackground.gameObject.SetActive(false);
        normalBackground.gameObject.SetActive(true);
        yield return new WaitForSeconds(.5f);
        yield return null;
    }

    /// <summary>
    /// Acts only while the collect button is showing, so clicks after it hides do nothing. The
    /// styling matches SetDisplayValues with collected and today both true, except that the today
    /// background stays on and the alpha and icon stay at full strength.
    /// </summary>
    public void OnCollectButtonClicked()
    {
        if (collectButton.activeSelf)
        {
            bool anim_isCollected = true;
            bool anim_isToday = true;
            done.gameObject.SetActive(anim_isCollected);
            dayBanner.gameObject.SetActive(!anim_isCollected || !anim_isToday);
            todayBackground.gameObject.SetActive(anim_isToday);
            normalBackground.gameObject.SetActive(!anim_isToday);
            dayBanner.color = ((anim_isToday) ? bannerColor_Today : bannerColor_Normal);
            canvasGroup.alpha = (anim_isCollected && !anim_isToday ? .7f : 1);
            itemAvatar.myImg.color = (anim_isCollected && !anim_isToday ? new Color(1, 1, 1, .55f) : Color.white);

            collectButton.SetActive(false);
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

            // Collection is only requested while the mail menu is open; otherwise the click
            // changes visuals and plays a sound, nothing more.
            if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Mail))
            {
                if (m_DailyRewardsParent != null)
                    m_DailyRewardsParent.CollectRewards(m_Day);
            }
        }
    }

    public int GetDay()
    {
        return m_Day;
    }

    /// <summary>
    /// Only items of category 10 are handled, split by currency type into coins or crowns; both
    /// branches follow the same steps. With an active benefit it shows the multiplier and an active
    /// tooltip formatted with the multiplier and the current tier. Otherwise it looks up the next
    /// benefit and shows the icon in the inactive color, with a locked tooltip formatted with the
    /// tier number and the multiplier.
    /// </summary>
    private void VIPBenefitCheck(GSItem anItem)
    {
        if (anItem.category == 10)
        {
            // The icon starts white and turns to the inactive color only on the locked path.
            m_VipIcon.image.color = Color.white;

		    int currencyType = DB.ItemDB.CurrencyType(anItem.ID, false);
            if (currencyType == (int)LocalUser.CurrencyEnum.coins)
            {
                GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCoins,
                    Singleton<VipManager>.Instance.VipPoints);
                // A benefit whose multiplier is 0 or below counts as none and falls through to the
                // next-tier lookup.
                if (benefit != null && benefit.FloatVariable > 0)
                {
                    TurnOnVIPObjects(benefit.FloatVariable);
                    GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCoins);
                    var tip = GSStaticData<GSTooltip>.ByID(benefitData.ActiveBenefitTooltipID);

                    if (tip != null)
                    {
                        // This overwrites the tooltip's text with its formatted result, always
                        // formatted from the original template. Listeners are also
                        // added on every call and never removed.
                        tip.localizedInfoText = string.Format(TipTemplate(tip), benefit.FloatVariable,
                            Singleton<VipManager>.Instance.GetCurrentTierLevel());
                        m_VipIcon.onClick.AddListener(() => { VIPTooltip(tip); });
                    }
                }
                else
                {
                    benefit = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCoins,
                        Singleton<VipManager>.Instance.VipPoints);
                    if (benefit != null && benefit.FloatVariable > 0)
                    {
                        // Unlike the active path, this path doesn't touch the multiplier text;
                        // only the icon is shown.
                        m_VipIcon.gameObject.SetActive(true);
                        GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCoins);
                        var tip = GSStaticData<GSTooltip>.ByID(benefitData.LockedBenefitTooltipID);
                        var tier = GSStaticData<GSVipTier>.ByID(benefit.VipTierID);

                        if (tip != null)
                        {
                            // The sorted index is 0-based, so adding 1 gives the tier number
                            // shown; for example, index 2 shows tier 3.
                            tip.localizedInfoText = string.Format(TipTemplate(tip), tier.GetSortedIndex() + 1,
                                benefit.FloatVariable);

                            m_VipIcon.onClick.AddListener(() => { VIPTooltip(tip); });
                            m_VipIcon.image.color = VipInactiveColor;
                        }
                    }
                }
            }
            else if (currencyType == (int)LocalUser.CurrencyEnum.crowns)
            {
                // Same steps as the coins branch, but using the daily login crowns benefit and its
                // tooltips.
                GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCrowns,
                    Singleton<VipManager>.Instance.VipPoints);
                if (benefit != null  && benefit.FloatVariable > 0)
                {
                    TurnOnVIPObjects(benefit.FloatVariable);
                    GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCrowns);
                    var tip = GSStaticData<GSTooltip>.ByID(benefitData.ActiveBenefitTooltipID);

                    if (tip != null)
                    {
                        tip.localizedInfoText = string.Format(TipTemplate(tip), benefit.FloatVariable,
                            Singleton<VipManager>.Instance.GetCurrentTierLevel());
                        m_VipIcon.onClick.AddListener(() => { VIPTooltip(tip); });
                    }
                }
                else
                {
                    benefit = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCrowns,
                        Singleton<VipManager>.Instance.VipPoints);
                    if (benefit != null && benefit.FloatVariable > 0)
                    {
                        m_VipIcon.gameObject.SetActive(true);
                        GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCrowns);
                        var tip = GSStaticData<GSTooltip>.ByID(benefitData.LockedBenefitTooltipID);
                        var tier = GSStaticData<GSVipTier>.ByID(benefit.VipTierID);

                        if (tip != null)
                        {
                            tip.localizedInfoText = string.Format(TipTemplate(tip), tier.GetSortedIndex() + 1,
                                benefit.FloatVariable);
                            m_VipIcon.onClick.AddListener(() => { VIPTooltip(tip); });
                            m_VipIcon.image.color = VipInactiveColor;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static cache shared by every cell and keyed by tooltip object. It keeps each tooltip's text
    /// as first seen, because formatting writes back into localizedInfoText and later calls must
    /// still format the unformatted text.
    /// </summary>
    private static readonly Dictionary<GSTooltip, string> s_TipTemplates = new Dictionary<GSTooltip, string>();

    /// <summary>
    /// The first call for a tooltip stores its current text. Later calls return that stored text
    /// even after localizedInfoText is overwritten; for example, a template "{0}x at tier {1}"
    /// stays the template after the tooltip's text becomes "2x at tier 3".
    /// </summary>
    private static string TipTemplate(GSTooltip tip)
    {
        string template;
        if (!s_TipTemplates.TryGetValue(tip, out template))
        {
            template = tip.localizedInfoText;
            s_TipTemplates[tip] = template;
        }
        return template;
    }

    /// <summary>
    /// Opens the shared tooltip window with the given data; the VIP icon's click listeners call it.
    /// </summary>
    void VIPTooltip(GSTooltip tooltip)
    {
        Tooltip.Get().OpenTooltip(tooltip);
    }

    /// <summary>
    /// Shows the multiplier text only while the collect button is hidden, and always shows the VIP
    /// icon. The text is built from the multiplier's string followed by "x".
    /// </summary>
    void TurnOnVIPObjects(float multiplier)
    {
        if(!collectButton.activeSelf)
            m_VipMultiplier.gameObject.SetActive(true);
        
        m_VipMultiplier.text = Core.Str.Build(multiplier.ToString(), "x");
        m_VipIcon.gameObject.SetActive(true);
    }

}
