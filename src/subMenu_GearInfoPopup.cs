/*
 * Fills and drives a popup for one character's gear slot: the current level, up to three stat rows
 * with the gain at the next level, the resources that level needs set against what the user holds,
 * and which of the upgrade and craft buttons is usable. Setup must run first. It stores the
 * character and slot and caches the current and next GSGearUpgrade and the requirement, and the
 * click handlers read those cached values. Upgrading calls GearUpgradeManager directly, while
 * crafting opens the confirmation popup, whose completion callback plays the craft animation. Both
 * paths end in PlayUpgradeTextFX, which flashes the stat rows recorded in m_StatTypes whose value
 * rose, and OnDisable shows again the hero model that Setup hid.
 */
using Core;
using Tweening;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class subMenu_GearInfoPopup : MonoBehaviour
{
    [SerializeField] private Text m_TitleText;
    [SerializeField] private Text m_LevelText;
    [SerializeField] private SpriteSwapper m_CurrentIcon;
    [SerializeField] private Text m_MaxLevelText;
    [SerializeField] private GameObject m_ResourcesContainer;
    [SerializeField] private GameObject m_FragmentObject;
    [SerializeField] private SpriteSwapper m_FragmentDesaturated;
    [SerializeField] private GameObject m_FragmentYellowMask;
    [SerializeField] private SpriteSwapper m_FragmentProgressFill;
    [SerializeField] private ScaleTween m_FragmentTween;
    [SerializeField] private GameObject m_EssenceObject;
    [SerializeField] private SpriteSwapper m_EssenceDesaturated;
    [SerializeField] private GameObject m_EssenceYellowMask;
    [SerializeField] private SpriteSwapper m_EssenceProgressFill;
    [SerializeField] private ScaleTween m_EssenceTween;
    [SerializeField] private GameObject m_ForgeDustObject;
    [SerializeField] private SpriteSwapper m_ForgeDustDesaturated;
    [SerializeField] private GameObject mForgeDustYellowMask;
    [SerializeField] private SpriteSwapper m_ForgeDustProgressFill;
    [SerializeField] private ScaleTween m_ForgeDustTween;

    [SerializeField] private Text m_FragmentCount;
    [SerializeField] private Text m_FragmentsRequired;
    [SerializeField] private Text m_EssenceCount;
    [SerializeField] private Text m_EssenceRequired;
    [SerializeField] private Text m_ForgeDustCount;
    [SerializeField] private Text m_ForgeDustRequired;
    [SerializeField] private GameObject m_UpgradeButton;
    [SerializeField] private SkeletonGraphic m_UpgradeFX;
    [SerializeField] private UIAnimationSequence m_UpgradeAnimationSequence;
    [SerializeField] private GameObject m_CraftButton;
    [SerializeField] private UIAnimationSequence m_CraftAnimationSequence;
    [SerializeField] private GameObject m_CraftingInfoButton;
    [SerializeField] private subMenu_GearConfirmationPopup m_ConfirmationPopup;

    /// <summary>
    /// These three parallel arrays are indexed by stat row 0 to 2, and Setup writes every index, so
    /// each serialized array must hold at least s_MAX_BONUS_FIELDS entries.
    /// </summary>
    [SerializeField] private Text[] m_StatNameText = new Text[s_MAX_BONUS_FIELDS];
    [SerializeField] private Text[] m_CurrentStatText = new Text[s_MAX_BONUS_FIELDS];
    [SerializeField] private Text[] m_DeltaStatText = new Text[s_MAX_BONUS_FIELDS];
    /// <summary>
    /// Offset handed to the flash effect that PlayUpgradeTextFX spawns on a row's current-value
    /// text.
    /// </summary>
    [SerializeField] private Vector2 m_UpgradeTextFxOffset = Vector2.zero;
    [SerializeField] private Color m_TextRed = Color.red;

    private Character m_Character = null;
    private GearSlot m_Slot = GearSlot.None;
    /// <summary>
    /// Records which stat each row shows, or StatType.none for an empty row or the passive row;
    /// PlayUpgradeTextFX reads it to decide which rows flash.
    /// </summary>
    private StatType[] m_StatTypes = new StatType[s_MAX_BONUS_FIELDS];
    /// <summary>
    /// After Setup, m_GearCurrent is never null because a level-0 placeholder stands in, while
    /// m_GearUpgrade is null when there is no next level.
    /// </summary>
    private GSGearUpgrade m_GearCurrent;
    private GSGearUpgrade m_GearUpgrade;
    private GSGearUpgradeRequirement m_UpgradeRequirement;
    /// <summary>
    /// Items resolved for the three resource tiers in Setup; each click handler opens a tooltip
    /// only when its item is set.
    /// </summary>
    private GSItem m_FragmentItem;
    private GSItem m_EssenceItem;
    private GSItem m_ForgeDustItem;

    /// <summary>
    /// Bounds the stat rows; the array initializers above can use it because static fields are
    /// initialized before any instance field.
    /// </summary>
    private static readonly int s_MAX_BONUS_FIELDS = 3; // stats and passives
    private static readonly Color s_FillColourGrey = new Color(0f, 0f, 0f, 0.6666f);
    private static readonly Color s_FillColourYellow = new Color(1f, 0.8352f, 0.1411f, 0.6666f);

    public void Setup(Character character, GearSlot slot)
    {
        m_Character = character;
        m_Slot = slot;

        m_ConfirmationPopup.gameObject.SetActive(false);
        VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);

        // With no upgrade yet, a blank level-0 record carrying the slot and rarity stands in, so
        // later reads of level, avatar, stats and passive need no null checks.
        m_GearCurrent = GSGearUpgrade.GetCurrentGearUpgrade(character, slot, false);
        if (m_GearCurrent == null)
        {
            m_GearCurrent = new GSGearUpgrade();
            m_GearCurrent.m_GearLevel = 0;
            m_GearCurrent.m_GearSlot = slot;
            m_GearCurrent.m_CharacterRarity = character.rarity;
        }
        // The requirement is looked up only when a next level exists, so otherwise
        // m_UpgradeRequirement keeps its earlier value and the checks below test m_GearUpgrade
        // first.
        m_GearUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);

        if (m_GearUpgrade != null)
        {
            m_UpgradeRequirement = GSGearUpgradeRequirement.GetRequirements(m_GearUpgrade.m_GearLevel, slot,  character.rarity);
        }

        string localizedGearName = character.GetGearSlotLocalizedName(slot);
        m_TitleText.text =
            Str.Build(LocUtil.Localize("TXT_UI_Gear_Craft"), ": ",
                !Str.IsEmpty(localizedGearName)
                    ? localizedGearName
                    : GearUpgradeManager.GetLocalizedFallBackGearName(slot));
        // Example: level 3 of a maximum of 10 gives "3/10", which is passed as the argument of the
        // localized current-level string.
        string levelText = Str.Build(m_GearCurrent.m_GearLevel.ToString(), "/", GearUpgradeManager.GetMaxUpgradeLevel(character, slot).ToString());
        m_LevelText.text = LocUtil.Localize("TXT_UI_Gear_CurrentLevel", new System.Object[] { levelText });
        // Falls back to the next level's avatar, as for the level-0 placeholder; when neither has
        // one, the sprite is left as it was.
        if (!Str.IsEmpty(m_GearCurrent.m_GearAvatar))
        {
            m_CurrentIcon.SetSprite(m_GearCurrent.m_GearAvatar);
        }
        else if (m_GearUpgrade != null && !Str.IsEmpty(m_GearUpgrade.m_GearAvatar))
        {
            m_CurrentIcon.SetSprite(m_GearUpgrade.m_GearAvatar);
        }

        // Clears every row first, so rows not filled on this call keep no text from an earlier
        // Setup.
        for (int i = 0; i < s_MAX_BONUS_FIELDS; ++i)
        {
            ClearStatField(i);
        }

        // Rows fill in enum order: first each stat the current level already raises, then stats
        // only the next level adds, then one passive row, stopping at three. If the current level
        // raises two stats and the next level adds a third, all rows are taken and the passive
        // gets none.
        System.Array statTypeArray = System.Enum.GetValues(typeof(StatType));
        int field = 0;
        foreach (StatType statType in statTypeArray)
        {
            if (m_GearCurrent.GetStatAdjustment(statType) > Core.Util.EPSILON)
            {
                PopulateStatField(statType, field++);
            }

            if (field >= s_MAX_BONUS_FIELDS)
            {
                break;
            }
        }

        if (field < s_MAX_BONUS_FIELDS && m_GearUpgrade != null)
        {
            foreach (StatType statType in statTypeArray)
            {
                // The <= EPSILON test on the current level skips stats already shown, so no stat
                // gets two rows.
                if (m_GearCurrent.GetStatAdjustment(statType) <= Core.Util.EPSILON &&
                    m_GearUpgrade.GetStatAdjustment(statType) > Core.Util.EPSILON)
                {
                    PopulateStatField(statType, field++);
                }

                if (field >= s_MAX_BONUS_FIELDS)
                {
                    break;
                }
            }
        }

        // PopulatePassiveBonus neither records a stat nor advances field, so the loop below marks
        // that row none and it never flashes.
        if (field < s_MAX_BONUS_FIELDS && m_GearUpgrade != null)
        {
            if (!Str.IsEmpty(m_GearCurrent.m_PassiveID) ||
                !Str.IsEmpty(m_GearUpgrade.m_PassiveID))
            {
                PopulatePassiveBonus(field);
            }
        }

        for (int i = field; i < s_MAX_BONUS_FIELDS; ++i)
        {
            m_StatTypes[i] = StatType.none;
        }

        // At the last level the max-level text replaces the whole resource block.
        if (m_GearUpgrade == null || m_UpgradeRequirement == null)
        {
            m_MaxLevelText.gameObject.SetActive(true);
            m_ResourcesContainer.SetActive(false);
        }
        else
        {
            m_MaxLevelText.gameObject.SetActive(false);
            m_ResourcesContainer.SetActive(true);

            // TryGetValue leaves the count at 0 for an item the user does not hold, and the count
            // also stays 0 when the item cannot be resolved, so the text then shows 0.
            int currentCount = 0;

            // first tier
            int fragments = m_UpgradeRequirement.m_RequiredSlotFragments;
            if (fragments > 0)
            {
                m_FragmentObject.SetActive(true);
                var itemID = m_UpgradeRequirement.m_SlotFragmentItemID;
                GSItem fragmentItem = GSStaticData<GSItem>.ByID(itemID);
                if (fragmentItem != null)
                {
                    m_FragmentItem = fragmentItem;
                    m_FragmentDesaturated.SetSprite(fragmentItem.img);
                    UIDesaturater.SetDesaturated(m_FragmentDesaturated.gameObject, true);
                    m_FragmentProgressFill.SetSprite(fragmentItem.img);
                    BlitzHelper.currentUser.items.TryGetValue(fragmentItem.ID, out currentCount);
                    // Fill is held divided by required: 3 of 5 gives 0.6 and the tween stays
                    // stopped, while 5 of 5 or more gives 1 or above and the tween plays from its
                    // reset start.
                    float fragmentFill = fragments > 0f ? (float)currentCount / fragments : 0.0f;
                    m_FragmentProgressFill.myImg.fillAmount = fragmentFill;

                    // The yellow mask shows only when the user is short and CanDeepCraftComponents
                    // accepts the shortfall, for example 4 when 10 are needed and 6 are held.
                    if (currentCount < fragments && GearUpgradeManager.CanDeepCraftComponents(fragmentItem.name_id, fragments - currentCount))
                    {
                        m_FragmentYellowMask.SetActive(true);
                    }
                    else
                    {
                        m_FragmentYellowMask.SetActive(false);
                    }

                    // Resets the tween before choosing play or stop, so no scale from an earlier
                    // Setup remains.
                    m_FragmentTween.SetNormalizedValue(0);

                    if (fragmentFill >= 1f)
                        m_FragmentTween.PlayForward();
                    else
                        m_FragmentTween.Stop();
                }
                m_FragmentCount.text = currentCount.ToString();
                m_FragmentsRequired.text = Str.Build("/", fragments.ToString());
                // The held count turns red while it is below the requirement.
                m_FragmentCount.color = currentCount < fragments ? m_TextRed : Color.white;
            }
            else
            {
                m_FragmentObject.SetActive(false);
            }

            // second tier
            currentCount = 0;
            int essences = m_UpgradeRequirement.m_RequiredPropertyEssences;
            if (essences > 0)
            {
                // The essence item depends on the character's affinity; unlike the fragment tier,
                // its object is activated only when that item resolves.
                string essenceID = m_UpgradeRequirement.GetEssenceIdForAffinity(character.affinity);
                GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceID);
                if (essenceItem != null)
                {
                    m_EssenceObject.SetActive(true);
                    m_EssenceItem = essenceItem;
                    m_EssenceDesaturated.SetSprite(essenceItem.img);
                    UIDesaturater.SetDesaturated(m_EssenceDesaturated.gameObject, true);
                    m_EssenceProgressFill.SetSprite(essenceItem.img);
                    BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out currentCount);
                    float essenceFill = essences > 0f ? (float)currentCount / essences : 0.0f;
                    m_EssenceProgressFill.myImg.fillAmount = essenceFill;

                    if (currentCount < essences && GearUpgradeManager.CanDeepCraftComponents(essenceItem.name_id, essences - currentCount))
                    {
                        m_EssenceYellowMask.SetActive(true);
                    }
                    else
                    {
                        m_EssenceYellowMask.SetActive(false);
                    }

                    m_EssenceTween.SetNormalizedValue(0);

                    if (essenceFill >= 1f)
                        m_EssenceTween.PlayForward();
                    else
                        m_EssenceTween.Stop();
                }
                m_EssenceCount.text = currentCount.ToString();
                m_EssenceRequired.text = Str.Build("/", essences.ToString());
                m_EssenceCount.color = currentCount < essences ? m_TextRed : Color.white;
            }
            else
            {
                m_EssenceObject.SetActive(false);
            }

            // third tier
            currentCount = 0;
            int forgeDusts = m_UpgradeRequirement.m_RequiredForgeDust;
            if (forgeDusts > 0)
            {
                m_ForgeDustObject.SetActive(true);
                // The forge dust item ID comes from the "forge dust itemID" property, and this
                // tier has no yellow-mask check.
                string forgeDustID = GSProperties.ByIdAsString("forge dust itemID");
                GSItem forgeDustItem = GSStaticData<GSItem>.ByID(forgeDustID);
                if (forgeDustItem != null)
                {
                    m_ForgeDustObject.SetActive(true);
                    m_ForgeDustItem = forgeDustItem;
                    m_ForgeDustDesaturated.SetSprite(forgeDustItem.img);
                    UIDesaturater.SetDesaturated(m_ForgeDustDesaturated.gameObject, true);
                    m_ForgeDustProgressFill.SetSprite(forgeDustItem.img);
                    BlitzHelper.currentUser.items.TryGetValue(forgeDustItem.ID, out currentCount);
                    float dustFill = forgeDusts > 0 ? (float)currentCount / forgeDusts : 0.0f;
                    m_ForgeDustProgressFill.myImg.fillAmount = dustFill;

                    m_ForgeDustTween.SetNormalizedValue(0);

                    if (dustFill >= 1f)
                        m_ForgeDustTween.PlayForward();
                    else
                        m_ForgeDustTween.Stop();
                }
                m_ForgeDustCount.text = currentCount.ToString();
                m_ForgeDustRequired.text = Str.Build("/", m_UpgradeRequirement.m_RequiredForgeDust.ToString());
                m_ForgeDustCount.color = currentCount < forgeDusts ? m_TextRed : Color.white;
            }
            else
            {
                m_ForgeDustObject.SetActive(false);
            }
        }

        // The upgrade button is live only when IsUpgradePossible with false succeeds. Otherwise it
        // is greyscaled but keeps its active state, and the craft button is shown, desaturated
        // unless IsUpgradePossible with true succeeds.
        if (m_GearUpgrade != null && m_UpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot, false))
        {
            m_UpgradeButton.SetActive(true);
            m_UpgradeButton.GetComponent<UIDesaturater>().SetGreyscaled(false);
            m_UpgradeFX.gameObject.SetActive(true);
            m_CraftButton.SetActive(false);
            m_CraftingInfoButton.SetActive(false);
        }
        else
        {
            m_UpgradeButton.GetComponent<UIDesaturater>().SetGreyscaled(true);
            m_UpgradeFX.gameObject.SetActive(false);
            m_CraftingInfoButton.SetActive(true);
            if (m_GearUpgrade != null && m_UpgradeRequirement != null &&
                GearUpgradeManager.IsUpgradePossible(character, slot, true))
            {
                m_CraftButton.SetActive(true);
                UIDesaturater.SetDesaturated(m_CraftButton.gameObject, false);
            }
            else
            {
                m_CraftButton.SetActive(true);
                UIDesaturater.SetDesaturated(m_CraftButton.gameObject, true);
            }
        }


        // Plays the opening zoop once all content is in place.
        ZoopAnimation.StartZoop(this.gameObject);
    }

    /// <summary>
    /// Writes the name, current value and next-level gain into one row and records the stat.
    /// Percentage stats are stored as fractions and scaled by 100, so 0.125 now and 0.15 next gives
    /// "12.5%" and "+2.5%"; other stats print unscaled with up to two decimals. With no next level,
    /// the delta text stays as ClearStatField left it.
    /// </summary>
    private void PopulateStatField(StatType stat, int fieldIndex)
    {
        m_StatNameText[fieldIndex].text = Character.GetStatLocalizedName(stat);
        if (IsStatPercentage(stat))
        {
            m_CurrentStatText[fieldIndex].text = string.Format("{0:0.##}%",
                m_GearCurrent.GetStatAdjustment(stat) * 100f);
            if (m_GearUpgrade != null)
            {
                m_DeltaStatText[fieldIndex].text = string.Format("+{0:0.##}%",
                    (m_GearUpgrade.GetStatAdjustment(stat) - m_GearCurrent.GetStatAdjustment(stat)) * 100f);
            }

        }
        else
        {
            m_CurrentStatText[fieldIndex].text = string.Format("{0:0.##}",
                m_GearCurrent.GetStatAdjustment(stat));
            if (m_GearUpgrade != null)
            {
                m_DeltaStatText[fieldIndex].text = string.Format("+{0:0.##}",
                    m_GearUpgrade.GetStatAdjustment(stat) - m_GearCurrent.GetStatAdjustment(stat));
            }
        }
        m_StatTypes[fieldIndex] = stat;
    }

    /// <summary>
    /// Puts the current passive's display name in the row's name text when its ID resolves; the two
    /// value texts stay empty.
    /// </summary>
    private void PopulatePassiveBonus(int fieldIndex)
    {
        if (!Str.IsEmpty(m_GearCurrent.m_PassiveID))
        {
            GSSkill currentPassive = GSStaticData<GSSkill>.ByID(m_GearCurrent.m_PassiveID);
            if (currentPassive != null)
            {
                m_StatNameText[fieldIndex].text = currentPassive.displayName;
            }
        }

        if (m_GearUpgrade != null && !Str.IsEmpty(m_GearUpgrade.m_PassiveID))
        {
            GSSkill nextPassive = GSStaticData<GSSkill>.ByID(m_GearUpgrade.m_PassiveID);
        }
    }

    private void ClearStatField(int fieldIndex)
    {
        m_StatNameText[fieldIndex].text = Str.EMPTY;
        m_CurrentStatText[fieldIndex].text = Str.EMPTY;
        m_DeltaStatText[fieldIndex].text = Str.EMPTY;
    }

    /// <summary>
    /// Only these three stats are shown as percentages in PopulateStatField.
    /// </summary>
    private bool IsStatPercentage(StatType stat)
    {
        return stat == StatType.crit
            || stat == StatType.critDamage
            || stat == StatType.defense;
    }

    /// <summary>
    /// Needs a subMenu_HeroGear among the ancestors to deselect slots, then plays the zoop with
    /// false, the counterpart of the call at the end of Setup.
    /// </summary>
    public void OnExitClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);

        GetComponentInParent<subMenu_HeroGear>().DeselectAllSlots();

        ZoopAnimation.StartZoop(this.gameObject, false);
    }

    /// <summary>
    /// The info and craft buttons share one path through OpenConfirmationPopup.
    /// </summary>
    public void OnInfoClicked()
    {
        OpenConfirmationPopup();
    }

    public void OnCraftClicked()
    {
        OpenConfirmationPopup();
    }

    public void OnUpgradeClicked()
    {
        // Read before upgrading so the flash can compare the stats before and after.
        var beforeCurrent = GSGearUpgrade.GetCurrentGearUpgrade(m_Character, m_Slot, false);
        GSGearUpgrade afterCurrent;
        bool upgradeSuccess = GearUpgradeManager.UpgradeGearItem(m_Character, m_Slot, out afterCurrent);
        if (upgradeSuccess)
        {
            m_UpgradeAnimationSequence.Play();
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_skill_upgrade");

            PlayUpgradeTextFX(beforeCurrent, afterCurrent);
        }
        else if (m_GearCurrent.m_GearLevel < GearUpgradeManager.GetMaxUpgradeLevel(m_Character, m_Slot) && !GearUpgradeManager.IsUpgradePending())
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip("Gear_Upgrade_Button");
        }
    }

    /// <summary>
    /// Each resource tooltip is built from the item cached for that tier in Setup.
    /// </summary>
    public void OnFragmentsClicked()
    {
        if (m_FragmentItem != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText = m_FragmentItem.localizedDisplayName;
            tooltip.localizedInfoText = m_FragmentItem.localizedDisplayDescription;
            tooltip.image = m_FragmentItem.img;
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void OnEssenceClicked()
    {
        if (m_EssenceItem != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText = m_EssenceItem.localizedDisplayName;
            tooltip.localizedInfoText = m_EssenceItem.localizedDisplayDescription;
            tooltip.image = m_EssenceItem.img;
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void OnForgeDustClicked()
    {
        if (m_ForgeDustItem != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText = m_ForgeDustItem.localizedDisplayName;
            tooltip.localizedInfoText = m_ForgeDustItem.localizedDisplayDescription;
            tooltip.image = m_ForgeDustItem.img;
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    /// <summary>
    /// Opens the confirmation popup only when IsUpgradePossible with true succeeds and the package
    /// reports canCraft, passing OnCraftComplete as the callback. Below the maximum level without a
    /// possible upgrade, the upgrade-button tooltip shows instead; at the maximum level nothing
    /// happens.
    /// </summary>
    public void OpenConfirmationPopup()
    {
        if (GearUpgradeManager.IsUpgradePossible(m_Character, m_Slot, true))
        {
            var package = GearUpgradeManager.GetGearUpgradePackage(m_Character, m_Slot);
            if (m_ConfirmationPopup != null && package.canCraft)
            {
                Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
                m_ConfirmationPopup.Initialize(package, OnCraftComplete);
            }
        }
        else if (m_GearCurrent.m_GearLevel < GearUpgradeManager.GetMaxUpgradeLevel(m_Character, m_Slot))
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip("Gear_Upgrade_Button");
        }
    }

    /// <summary>
    /// Called by the confirmation popup with the records before and after crafting.
    /// </summary>
    private void OnCraftComplete(GSGearUpgrade previousUpgrade, GSGearUpgrade currentUpgrade)
    {
        m_CraftAnimationSequence.Play();

        PlayUpgradeTextFX(previousUpgrade, currentUpgrade);
    }

    /// <summary>
    /// Flashes each recorded row whose stat rose by at least EPSILON. A null previous record counts
    /// as 0, so a first level that raises a stat from nothing to 0.05 flashes that row;
    /// currentUpgrade must not be null.
    /// </summary>
    private void PlayUpgradeTextFX(GSGearUpgrade previousUpgrade, GSGearUpgrade currentUpgrade)
    {
        for (int i = 0; i < m_StatTypes.Length; i++)
        {
            if (m_StatTypes[i] == StatType.none)
                continue;

            var previousStatAdjustment = previousUpgrade != null ? previousUpgrade.GetStatAdjustment(m_StatTypes[i]) : 0f;
            var currentStatAdjusment = currentUpgrade.GetStatAdjustment(m_StatTypes[i]);

            if (currentStatAdjusment - previousStatAdjustment >= Core.Util.EPSILON)
            {
                var rectTransform = m_CurrentStatText[i].rectTransform;
                VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, rectTransform, m_UpgradeTextFxOffset, 5f);
            }
        }
    }

    /// <summary>
    /// Shows again the hero model anchor that Setup hid, and skips this when the manager or anchor
    /// is absent.
    /// </summary>
    private void OnDisable()
    {
        if (VillageManager.Instance != null && VillageManager.Instance.m_HeroModelAnchor != null)
        {
            VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
        }
    }
}
