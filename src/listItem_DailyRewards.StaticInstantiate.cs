/*
 * Builds and drives one daily-reward tile. The static Instantiate loads the prefab, may redirect
 * its widget fields to the weekly layout, then SetValues fills the quantity, day label, icon,
 * tooltip, display state and VIP markers and stores the parent menu. SetDisplayValues derives what
 * is visible from the today, collected and claimable flags. DoAnim and OnCollectButtonClicked
 * later switch the same widgets when a reward is taken. VIPBenefitCheck handles coin or crown
 * items and shows either the active multiplier or a hint for the tier that unlocks it.
 */
using UnityEngine;
using System.Collections;
using System;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;
using DG.Tweening;
using Store;

public partial class listItem_DailyRewards : MonoBehaviour
{
    /// <summary>
    /// The hex color is read from the property table on every access.
    /// </summary>
    private Color VipInactiveColor
    {
        get { return ColorConstants.FromHex(GSProperties.ByIdAsString("vip daily reward inactive color")); }
    }

	public static listItem_DailyRewards Instantiate(GSItem anItem, int q, int day, bool isToday, bool isCollected, bool isBonus, bool claimable, menu_DailyRewards rewardsParent, bool isWeekly)
    {
        // Instantiate
        listItem_DailyRewards item = Object.Instantiate(Resources.Load<listItem_DailyRewards>(ResourcePaths.LISTITEM_DAILYREWARDS_RESOURCES_PATH));

        if(isWeekly)
        {
            // This must run before SetValues, because SetValues writes through the redirected
            // fields and so fills the week widgets.
            SwapWeekRewardValues(ref item);
        }

        // Set Values
		SetValues(ref item, anItem, q, day, isToday, isCollected, isBonus, claimable, rewardsParent);

        // Return
        return item;
    }

    static void SetValues(ref listItem_DailyRewards item, GSItem anItem, int q, int day, bool isToday, bool isCollected, bool isBonus, bool claimable, menu_DailyRewards rewardsParent)
    {
        // A quantity of 3 gives "x3". The day label is the upper-cased localized day word followed
        // by the day number.
        item.txtQ.text = "x" + q;
        LocUtil.AssignText(item.txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Day.ToUpper() + " " + day);

        item.m_Day = day;

            item.itemAvatar.SetSprite(DB.ItemDB.LoadSpriteImageName(anItem.ID, true), false);
            item.tooltip.SetCustomTooltipWithImage(anItem.localizedDisplayName, anItem.localizedDisplayDescription, anItem.img, null);

        // Display values are set before the VIP check because TurnOnVIPObjects reads
        // collectButton.activeSelf, which SetDisplayValues decides.
        item.SetDisplayValues(isToday, isCollected, claimable);
        item.VIPBenefitCheck(anItem);
        item.m_DailyRewardsParent = rewardsParent;
    }

    static void SwapWeekRewardValues(ref listItem_DailyRewards item)
    {
        // Each field is pointed at its week_ counterpart so that later code needs no weekly
        // branch; the week panel is shown and the month panel hidden.
        item.WeekPanel.SetActive(true);
        item.txtQ = item.week_TxtQ;
        item.txtDay = item.week_TxtDay;
        item.itemAvatar = item.week_ItemAvatar;
        item.tooltip = item.week_Tooltip;
        item.done = item.week_Done;
        item.dayBanner = item.week_DayBanner;
        item.todayBackground = item.week_TodayBackground;
        item.normalBackground = item.week_NormalBackground;
        item.dayBanner = item.week_DayBanner;
        item.canvasGroup = item.week_CanvasGroup;
        item.itemAvatar = item.week_ItemAvatar;
        item.collectButton = item.week_CollectButton;
        item.m_VipIcon = item.week_VipIcon;
        item.m_VipMultiplier = item.week_VipMultiplier;
        item.MonthPanel.SetActive(false);
    }

	public void SetDisplayValues(bool isToday, bool isCollected, bool claimable)
	{
		done.gameObject.SetActive(isCollected);

		dayBanner.gameObject.SetActive(!isCollected);
		todayBackground.gameObject.SetActive(isToday && !isCollected);
		// The normal background is the exact complement of the today background, so one of the two
		// is visible at any time.
		normalBackground.gameObject.SetActive(!todayBackground.gameObject.activeSelf);

		dayBanner.color = !isToday ? bannerColor_Normal : bannerColor_Today;

		// Collected tiles are dimmed: the group alpha drops to 0.7 and the icon alpha to 0.55.
		canvasGroup.alpha = !isCollected ? 1f : .7f;
		itemAvatar.myImg.color = !isCollected ? Color.white : new Color(1f, 1f, 1f, .55f);

        // For today's tile the localized today text replaces the day label set in SetValues.
        if (isToday)
        {
            LocUtil.AssignText(txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Today.ToUpper());
        }

		if (collectButton != null)
        {
			// The button appears only for a reward that is claimable and not yet collected; a null
			// collectButton is skipped.
			if (!isCollected && claimable != false)
				collectButton.SetActive(true);
			else
				collectButton.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the button, and for doneIn shows the collected look while the day label grows from 0.1
	/// to 1.7 over 0.2s and then settles to 1 over 0.08s. Every type ends on the normal background,
	/// and the coroutine finishes after 0.5s plus one frame.
	/// </summary>
	public IEnumerator DoAnim(AnimType anim)
	{
		collectButton.SetActive(false);

		if (anim == AnimType.doneIn)
		{ 
			SetDisplayValues(true, true, false);
			txtDay.rectTransform.localScale = new Vector3(0.1f, 0.1f, 1f);
			txtDay.rectTransform.DOScale(1.7f, 0.2f).OnComplete(() => 
			{
				txtDay.rectTransform.DOScale(1f, 0.08f);
			});
		}

		todayBackground.gameObject.SetActive(false);
		normalBackground.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.5f);
		yield return null;
	}

	public void OnCollectButtonClicked()
	{
		// Remove collect button
		if (collectButton.activeSelf)
		{
            // The fixed true flags give a collected-today look with the tick, the today
            // background, full alpha and a white icon, unlike SetDisplayValues, which dims
            // collected tiles.
            bool isCollected = true;
            bool isToday = true;

            //set display variables to be enabled after rewards are collected for better visibility
            done.gameObject.SetActive(isCollected);
            dayBanner.gameObject.SetActive(!isCollected || !isToday);
            todayBackground.gameObject.SetActive(isToday);
            normalBackground.gameObject.SetActive(!isToday);           
            dayBanner.color = !isToday ? bannerColor_Normal : bannerColor_Today;
            canvasGroup.alpha = !isCollected || isToday ? 1f : .7f;
            itemAvatar.myImg.color = !isCollected || isToday ? Color.white : new Color(1f, 1f, 1f, .55f);
            
            collectButton.SetActive(false);

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

            // The parent is asked to collect this tile's day only while the mail menu is open.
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
    /// Only VIP-category items are handled, coins when CurrencyType is 2 and crowns when it is 1.
    /// An unlocked benefit with a positive value shows the multiplier and its tooltip; otherwise
    /// the next benefit shows the icon with a locked tooltip.
    /// </summary>
    private void VIPBenefitCheck(GSItem anItem)
    {
        if (anItem.category == GSItem.Category.VIP)
        {
            // The icon starts white; only the locked branch tints it.
            m_VipIcon.image.color = Color.white;

            var currencyType = DB.ItemDB.CurrencyType(anItem.ID);

            if (DB.ItemDB.CurrencyType(anItem.ID) == 2)
            {
                //Coin Type

                GSVipBenefit coinBenefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCoins, Singleton<VipManager>.Instance.VipPoints);

                // A benefit with value 0 counts as not unlocked and falls through to the next-tier
                // lookup.
                if (coinBenefit != null && coinBenefit.FloatVariable > 0)
                {
                    //Player has Unlocked the Benefit
                    TurnOnVIPObjects(coinBenefit.FloatVariable);

                    var coindata = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCoins);
                    GSTooltip tooltip = GSTooltip.ByID(coindata.ActiveBenefitTooltipID);

                    if (tooltip != null)
                    {
                        // Overwrites the shared tooltip text with the formatted string, always
                        // formatted from the original template.
                        tooltip.localizedInfoText = string.Format(TipTemplate(tooltip), coinBenefit.FloatVariable, Singleton<VipManager>.Instance.GetCurrentTierLevel());

                        m_VipIcon.onClick.AddListener(() => VIPTooltip(tooltip));
                    }
                }
                else
                {
                    //Show Locked benefit tooltip so that the player knows this bonus exists
                    coinBenefit = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCoins, Singleton<VipManager>.Instance.VipPoints);

                    if (coinBenefit != null && coinBenefit.FloatVariable > 0)
                    {
                        // The locked branch shows the icon but not the multiplier text.
                        m_VipIcon.gameObject.SetActive(true);

                        var coindata = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCoins);
                        GSTooltip tooltip = GSTooltip.ByID(coindata.LockedBenefitTooltipID);

                        GSVipTier requiredTier = GSVipTier.ByID(coinBenefit.VipTierID);

                        if (tooltip != null)
                        {
                            // The required tier is shown one-based, so sorted index 0 reads as
                            // tier 1. The arguments here are tier first, then amount, the reverse
                            // of the active tooltip.
                            tooltip.localizedInfoText = string.Format(TipTemplate(tooltip), requiredTier.GetSortedIndex() + 1, coinBenefit.FloatVariable);

                            m_VipIcon.onClick.AddListener(() => VIPTooltip(tooltip));
                            // The inactive tint is applied only when a locked tooltip was found.
                            m_VipIcon.image.color = VipInactiveColor;
                        }
                    }
                }
            }
            else if(DB.ItemDB.CurrencyType(anItem.ID) == 1)
            {
                //Crown Type

                GSVipBenefit crownBenefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCrowns, Singleton<VipManager>.Instance.VipPoints);

                // Mirrors the coin branch with the crown benefit type.
                if (crownBenefit != null && crownBenefit.FloatVariable > 0)
                {
                    //Player has Unlocked the Benefit
                    TurnOnVIPObjects(crownBenefit.FloatVariable);

                    var crowndata = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCrowns);
                    GSTooltip tooltip = GSTooltip.ByID(crowndata.ActiveBenefitTooltipID);

                    if (tooltip != null)
                    {
                        tooltip.localizedInfoText = string.Format(TipTemplate(tooltip), crownBenefit.FloatVariable, Singleton<VipManager>.Instance.GetCurrentTierLevel());

                        m_VipIcon.onClick.AddListener(() => VIPTooltip(tooltip));
                    }
                }
                else 
                {
                    //Show Locked benefit tooltip so that the player knows this bonus exists
                    crownBenefit = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCrowns, Singleton<VipManager>.Instance.VipPoints);

                    if(crownBenefit != null && crownBenefit.FloatVariable > 0)
                    {
                        m_VipIcon.gameObject.SetActive(true);

                        var crowndata = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCrowns);
                        GSTooltip tooltip = GSTooltip.ByID(crowndata.LockedBenefitTooltipID);

                        GSVipTier requiredTier = GSVipTier.ByID(crownBenefit.VipTierID);

                        if (tooltip != null)
                        {
                            tooltip.localizedInfoText = string.Format(TipTemplate(tooltip), requiredTier.GetSortedIndex() + 1, crownBenefit.FloatVariable);

                            m_VipIcon.onClick.AddListener(() => VIPTooltip(tooltip));
                            m_VipIcon.image.color = VipInactiveColor;
                        }
                    }
                }

            }
        }
    }

    void VIPTooltip(GSTooltip tooltip)
    {
        Tooltip.Get().OpenTooltip(tooltip);
    }

    /// <summary>
    /// The multiplier text becomes visible only while the collect button is hidden, but its value
    /// and the icon are set in every case.
    /// </summary>
    void TurnOnVIPObjects(float multiplier)
    {
        if(!collectButton.activeSelf)
        {
            m_VipMultiplier.gameObject.SetActive(true);
        }

        m_VipMultiplier.text = string.Format(ScriptLocalization.TXT_SCRIPTS_VIP_BonusMultiplier, multiplier);

        m_VipIcon.gameObject.SetActive(true);
    }
}
