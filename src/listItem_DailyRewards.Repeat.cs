/*
 * Displays one day of the login reward calendar and handles its claim button. Setup can first
 * redirect the shared widget fields to the weekly layout's widgets; SetValues then writes text,
 * icon and tooltip through whichever widgets are referenced, so the swap must come first.
 * SetDisplayValues derives the collected, today and claimable look, and DoAnim plays the
 * collection animation as a coroutine. OnCollectButtonClicked shows the row as collected today and
 * asks the parent menu to collect that day. For coin and crown items, VIPBenefitCheck adds a VIP
 * multiplier marker and an icon tooltip, either for an active benefit or for the next tier that
 * unlocks one.
 */
using ColorExtension;
using Core;
using DB;
using DG.Tweening;
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#nullable disable
public partial class listItem_DailyRewards : MonoBehaviour
{
  private Color VipInactiveColor
  {
    // The colour is parsed from a hex string property on every read; nothing is cached.
    get => ColorConstants.FromHex(GSProperties.ByIdAsString("vip daily reward inactive color"));
  }

  public void Setup(
    GSItem anItem,
    int q,
    int day,
    bool isToday,
    bool isCollected,
    bool isBonus,
    bool claimable,
    menu_DailyRewards rewardsParent,
    bool isWeekly)
  {
    // Weekly rows reuse the same fields, so the swap points them at the week widgets before
    // anything is written.
    if (isWeekly)
      this.SwapWeekRewardValues();
    this.SetValues(anItem, q, day, isToday, isCollected, isBonus, claimable, rewardsParent);
  }

  private void SetValues(
    GSItem anItem,
    int q,
    int day,
    bool isToday,
    bool isCollected,
    bool isBonus,
    bool claimable,
    menu_DailyRewards rewardsParent)
  {
    // Concatenating with the boxed int gives, for example, q = 3 -> "x3".
    this.txtQ.text = "x" + (object) q;
    // The localized day word is uppercased and joined to the number with a space. For today's row,
    // SetDisplayValues later replaces this text.
    LocUtil.AssignText(this.txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Day.ToUpper() + " " + (object) day);
    this.m_Day = day;
    this.itemAvatar.SetSprite(ItemDB.LoadSpriteImageName(anItem.ID, true));
    if (TooltipButton.RequiresCustomKeyTooltip(anItem.category))
      this.tooltip.SetCustomTooltipForKey(anItem.ID, anItem.localizedDisplayName, anItem.localizedDisplayDescription, anItem.img);
    else
      this.tooltip.SetCustomTooltipWithImage(anItem.localizedDisplayName, anItem.localizedDisplayDescription, anItem.img);
    // Display state must be set before VIPBenefitCheck, because TurnOnVIPObjects reads the collect
    // button's active state to decide whether to show the multiplier text.
    this.SetDisplayValues(isToday, isCollected, claimable);
    this.VIPBenefitCheck(anItem);
    // OnCollectButtonClicked needs this parent to forward the collection for m_Day.
    this.m_DailyRewardsParent = rewardsParent;
  }

  /// <summary>
  /// Repoints the widget fields at their week_ counterparts and shows the week panel while hiding
  /// the month panel. From then on, every method of this object works on the weekly widgets.
  /// </summary>
  private void SwapWeekRewardValues()
  {
    this.WeekPanel.SetActive(true);
    this.txtQ = this.week_TxtQ;
    this.txtDay = this.week_TxtDay;
    this.itemAvatar = this.week_ItemAvatar;
    this.tooltip = this.week_Tooltip;
    this.done = this.week_Done;
    this.dayBanner = this.week_DayBanner;
    this.todayBackground = this.week_TodayBackground;
    this.normalBackground = this.week_NormalBackground;
    this.dayBanner = this.week_DayBanner;
    this.canvasGroup = this.week_CanvasGroup;
    this.itemAvatar = this.week_ItemAvatar;
    this.collectButton = this.week_CollectButton;
    this.m_VipIcon = this.week_VipIcon;
    this.m_VipMultiplier = this.week_VipMultiplier;
    this.MonthPanel.SetActive(false);
  }

  /// <summary>
  /// Collected rows show the done mark, a canvas alpha of 0.7 and a faded icon. Only today's
  /// uncollected row gets the today background, and the normal background is always its opposite.
  /// Example: isToday true and isCollected false give a visible banner in the today colour, the
  /// today background and full alpha.
  /// </summary>
  public void SetDisplayValues(bool isToday, bool isCollected, bool claimable)
  {
    ((Component) this.done).gameObject.SetActive(isCollected);
    ((Component) this.dayBanner).gameObject.SetActive(!isCollected);
    ((Component) this.todayBackground).gameObject.SetActive(isToday && !isCollected);
    ((Component) this.normalBackground).gameObject.SetActive(!((Component) this.todayBackground).gameObject.activeSelf);
    ((Graphic) this.dayBanner).color = isToday ? this.bannerColor_Today : this.bannerColor_Normal;
    this.canvasGroup.alpha = isCollected ? 0.7f : 1f;
    ((Graphic) this.itemAvatar.myImg).color = isCollected ? new Color(1f, 1f, 1f, 0.55f) : Color.white;
    if (isToday)
      LocUtil.AssignText(this.txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Today.ToUpper());
    // The collect button may be unassigned here; when it is present, it shows only for an
    // uncollected, claimable day.
    if (!((UnityEngine.Object) this.collectButton != (UnityEngine.Object) null))
      return;
    if (!isCollected && claimable)
      this.collectButton.SetActive(true);
    else
      this.collectButton.SetActive(false);
  }

  /// <summary>
  /// Hides the claim button first. For doneIn, it forces the collected-today look and pops the day
  /// label from a scale of 0.1 up to 1.7 over 0.2 s, then back to 1 over 0.08 s. Both types end on
  /// the normal background and wait half a second plus one frame, so a caller can yield on this
  /// coroutine to sequence rows.
  /// </summary>
  public IEnumerator DoAnim(listItem_DailyRewards.AnimType anim)
  {
    this.collectButton.SetActive(false);
    if (anim == listItem_DailyRewards.AnimType.doneIn)
    {
      this.SetDisplayValues(true, true, false);
      ((Transform) ((Graphic) this.txtDay).rectTransform).localScale = new Vector3(0.1f, 0.1f, 1f);
      ((Transform) ((Graphic) this.txtDay).rectTransform).DOScale(1.7f, 0.2f).OnComplete<Tweener>((TweenCallback) (() => ((Transform) ((Graphic) this.txtDay).rectTransform).DOScale(1f, 0.08f)));
    }
    ((Component) this.todayBackground).gameObject.SetActive(false);
    ((Component) this.normalBackground).gameObject.SetActive(true);
    yield return (object) new WaitForSeconds(0.5f);
    yield return (object) null;
  }

  public void OnCollectButtonClicked()
  {
    // Clicks are ignored while the button is hidden.
    if (!this.collectButton.activeSelf)
      return;
    // Unlike SetDisplayValues, collected-and-today here keeps full alpha, a white icon and the
    // today background, with the banner hidden.
    bool isCollected = true;
    bool isToday = true;
    ((Component) this.done).gameObject.SetActive(isCollected);
    ((Component) this.dayBanner).gameObject.SetActive(!isCollected || !isToday);
    ((Component) this.todayBackground).gameObject.SetActive(isToday);
    ((Component) this.normalBackground).gameObject.SetActive(!isToday);
    ((Graphic) this.dayBanner).color = isToday ? this.bannerColor_Today : this.bannerColor_Normal;
    this.canvasGroup.alpha = isCollected && !isToday ? 0.7f : 1f;
    ((Graphic) this.itemAvatar.myImg).color = isCollected && !isToday ? new Color(1f, 1f, 1f, 0.55f) : Color.white;
    this.collectButton.SetActive(false);
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    // The parent is asked to collect only while the mail menu is open and a parent was set;
    // otherwise the change is purely visual.
    if (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Mail) || !((UnityEngine.Object) this.m_DailyRewardsParent != (UnityEngine.Object) null))
      return;
    this.m_DailyRewardsParent.CollectRewards(this.m_Day);
  }

  public int GetDay() => this.m_Day;

  /// <summary>
  /// Only category 10 items go further. CurrencyType then routes type 2 to the DailyLoginCoins
  /// benefit and type 1 to DailyLoginCrowns, and the two branches follow the same pattern.
  /// </summary>
  private void VIPBenefitCheck(GSItem anItem)
  {
    if (anItem.category != 10)
      return;
    ((Graphic) ((Selectable) this.m_VipIcon).image).color = Color.white;
    ItemDB.CurrencyType(anItem.ID);
    if (ItemDB.CurrencyType(anItem.ID) == 2)
    {
      // This is the highest benefit already reached with the current VIP points. A positive
      // multiplier shows the active marker and the active-benefit tooltip.
      GSVipBenefit benefitOfType = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCoins, Singleton<VipManager>.Instance.VipPoints);
      if (benefitOfType != null && (double) benefitOfType.FloatVariable > 0.0)
      {
        this.TurnOnVIPObjects(benefitOfType.FloatVariable);
        GSTooltip tip = GSStaticData<GSTooltip>.ByID(GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCoins).ActiveBenefitTooltipID);
        if (tip != null)
        {
          // The shared tooltip text is formatted in place, always from the original template.
          tip.localizedInfoText = string.Format(TipTemplate(tip), (object) benefitOfType.FloatVariable, (object) Singleton<VipManager>.Instance.GetCurrentTierLevel());
          // AddListener appends, so each VIPBenefitCheck on the same object adds another listener
          // to the icon.
          this.m_VipIcon.onClick.AddListener((UnityAction) (() => this.VIPTooltip(tip)));
        }
      }
      else
      {
        // With no active benefit, the next benefit above the current points is advertised instead:
        // the icon is shown in the inactive colour, and the locked tooltip names the tier and the
        // multiplier.
        benefitOfType = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCoins, Singleton<VipManager>.Instance.VipPoints);
        if (benefitOfType != null && (double) benefitOfType.FloatVariable > 0.0)
        {
          ((Component) this.m_VipIcon).gameObject.SetActive(true);
          GSVipBenefitData gsVipBenefitData = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCoins);
          GSTooltip tip = GSStaticData<GSTooltip>.ByID(gsVipBenefitData.LockedBenefitTooltipID);
          GSVipTier gsVipTier = GSStaticData<GSVipTier>.ByID(benefitOfType.VipTierID);
          if (tip != null)
          {
            // The tier is shown as its sorted index plus one; for example, index 2 is shown as 3.
            tip.localizedInfoText = string.Format(TipTemplate(tip), (object) (gsVipTier.GetSortedIndex() + 1), (object) benefitOfType.FloatVariable);
            this.m_VipIcon.onClick.AddListener((UnityAction) (() => this.VIPTooltip(tip)));
            ((Graphic) ((Selectable) this.m_VipIcon).image).color = this.VipInactiveColor;
          }
        }
      }
    }
    else
    {
      // Currency types other than 1 and 2 get no VIP marker.
      if (ItemDB.CurrencyType(anItem.ID) != 1)
        return;
      GSVipBenefit benefitOfType = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCrowns, Singleton<VipManager>.Instance.VipPoints);
      if (benefitOfType != null && (double) benefitOfType.FloatVariable > 0.0)
      {
        this.TurnOnVIPObjects(benefitOfType.FloatVariable);
        GSTooltip tip = GSStaticData<GSTooltip>.ByID(GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCrowns).ActiveBenefitTooltipID);
        if (tip != null)
        {
          tip.localizedInfoText = string.Format(TipTemplate(tip), (object) benefitOfType.FloatVariable, (object) Singleton<VipManager>.Instance.GetCurrentTierLevel());
          this.m_VipIcon.onClick.AddListener((UnityAction) (() => this.VIPTooltip(tip)));
        }
      }
      else
      {
        benefitOfType = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.DailyLoginCrowns, Singleton<VipManager>.Instance.VipPoints);
        // Returns without showing anything when no higher tier offers a positive multiplier.
        if (benefitOfType == null || (double) benefitOfType.FloatVariable <= 0.0)
          return;
        ((Component) this.m_VipIcon).gameObject.SetActive(true);
        GSVipBenefitData gsVipBenefitData = GSVipBenefitData.ByBenefitType(GSVipBenefit.BenefitType.DailyLoginCrowns);
        GSTooltip tip = GSStaticData<GSTooltip>.ByID(gsVipBenefitData.LockedBenefitTooltipID);
        GSVipTier gsVipTier = GSStaticData<GSVipTier>.ByID(benefitOfType.VipTierID);
        if (tip == null)
          return;
        tip.localizedInfoText = string.Format(TipTemplate(tip), (object) (gsVipTier.GetSortedIndex() + 1), (object) benefitOfType.FloatVariable);
        this.m_VipIcon.onClick.AddListener((UnityAction) (() => this.VIPTooltip(tip)));
        ((Graphic) ((Selectable) this.m_VipIcon).image).color = this.VipInactiveColor;
      }
    }
  }

  private void VIPTooltip(GSTooltip tooltip) => Tooltip.Get().OpenTooltip(tooltip);

  /// <summary>
  /// The multiplier text is activated only while the claim button is hidden, but the icon is always
  /// shown. The text is built from the number and "x" through Str.Build.
  /// </summary>
  private void TurnOnVIPObjects(float multiplier)
  {
    if (!this.collectButton.activeSelf)
      ((Component) this.m_VipMultiplier).gameObject.SetActive(true);
    this.m_VipMultiplier.text = Str.Build(multiplier.ToString(), "x");
    ((Component) this.m_VipIcon).gameObject.SetActive(true);
  }

  /// <summary>
  /// In DoAnim, DefaultIn only resets the backgrounds and waits, while doneIn also plays the
  /// collected animation.
  /// </summary>
  public enum AnimType
  {
    DefaultIn,
    doneIn,
  }
}
