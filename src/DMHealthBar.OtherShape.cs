/*
 * Drives an animated health and shield bar for one battle character. SetBattleCharacter snaps the
 * stored values and draws them at once. After that, each frame Update asks the character whether
 * values changed, UpdateValues queues any new targets, LerpValues eases one queued stat at a time,
 * and UpdateDisplay redraws the bars and text when flagged. While the character is in preview,
 * nothing is queued; the previewed values are drawn against the eased ones and coloured as damage,
 * heal or shield. Guild titans in a raid event take max health and health from event phase
 * progress instead of their own HP.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public partial class DMHealthBar : MonoBehaviour
{
    /// <summary>
    /// Easing speed as a fraction of max health per second: a 250 change on a 1000 max eases over
    /// 0.25 seconds, and MAX_LERP_DURATION caps longer changes.
    /// </summary>
    static readonly float LERP_RATE = 1.0f;
    static readonly float MAX_LERP_DURATION = 1.0f;

    /// <summary>
    /// A null argument is ignored and the previous character is kept. Queues are cleared before the
    /// values are snapped, so old targets can't ease away from the new values.
    /// </summary>
    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        if (battleCharacter == null)
        {
            return;
        }

        m_BattleCharacter = battleCharacter;

        ClearValueUpdates();
        InitializeValues();
        UpdateDisplay();

        if (m_BossIcon != null && !Str.IsEmpty(m_BattleCharacter.character.bossIcon))
        {
            m_BossIcon.SetSprite(m_BattleCharacter.character.bossIcon, false);
        }
    }

    /// <summary>
    /// Only drops the reference, so Update returns early from then on; queued updates are left as
    /// they are.
    /// </summary>
    public void ClearBattleCharacter()
    {
        m_BattleCharacter = null;
    }

    /// <summary>
    /// True while any stat is queued or one is still easing.
    /// </summary>
    public bool IsUpdating()
    {
        return (m_ValueUpdates.Count > 0) || (m_ValueUpdate != ValueUpdate.None);
    }

    /// <summary>
    /// Starts from the character's clamped values and returns them when there is no raid event or a
    /// phase or goal is missing. Progress is event progress plus boss damage from this battle.
    /// Example: current goal 1000, next goal 3000, progress 1800 gives max 2000, progress 800,
    /// health 1200. Health is kept at 1 or more, and shield always comes from the character.
    /// </summary>
    void CalculateCurrentTitanValues(out float maxHealth, out float health, out float shield)
    {
        maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1.0f);
        health = Mathf.Max(m_BattleCharacter.character.hp, 0.0f);
        shield = Mathf.Max(m_BattleCharacter.character.shield, 0.0f);

        if (BattleInitData.raidEvent == null)
        {
            return;
        }

        int progress = BattleInitData.raidEvent.GetCurrentProgress() + BattleManager.Instance().GetBossDamageDealt();
        bool isFinalPhase = GSRaidEventPhase.IsFinalPhaseFromProgress(BattleInitData.eventID, progress);
        GSRaidEventPhase currentPhase = GSRaidEventPhase.GetPhaseFromProgress(BattleInitData.eventID, progress);
        GSRaidEventPhase nextPhase = GSRaidEventPhase.GetNextPhaseFromProgress(BattleInitData.eventID, progress);

        if (currentPhase == null || currentPhase.ProgressionEventGoal == null
            || nextPhase == null || nextPhase.ProgressionEventGoal == null)
        {
            return;
        }

        maxHealth = nextPhase.ProgressionEventGoal.requiredCount;

        // Past the next goal, only this battle's damage counts, wrapped by the goal: next goal
        // 3000 and 3500 damage give progress 500 and health 2500.
        if (progress >= nextPhase.ProgressionEventGoal.requiredCount)
        {
            progress = BattleManager.Instance().GetBossDamageDealt();
            progress %= Mathf.RoundToInt(maxHealth);
        }
        else if (!isFinalPhase
            && !Str.Equals(currentPhase.id, nextPhase.id))
        {
            maxHealth = maxHealth - currentPhase.ProgressionEventGoal.requiredCount;
            progress -= currentPhase.ProgressionEventGoal.requiredCount;
        }

        health = Mathf.Max(maxHealth - progress, 1.0f);
    }

    /// <summary>
    /// Both branches leave no stat easing, so the bar shows these values at once.
    /// </summary>
    void InitializeValues()
    {
        // Only do this for titans in events for now.
        if (m_BattleCharacter.character.isGuildTitan
            && BattleInitData.raidEvent != null)
        {
            CalculateCurrentTitanValues(out m_MaxHealth, out m_Health, out m_Shield);
            m_ValueUpdate = ValueUpdate.None;
        }
        else
        {
            m_MaxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1.0f);
            m_Health = Mathf.Max(m_BattleCharacter.character.hp, 0.0f);
            m_Shield = Mathf.Max(m_BattleCharacter.character.shield, 0.0f);
            m_ValueUpdate = ValueUpdate.None;
        }
    }

    /// <summary>
    /// The four lists are cleared together because each entry in m_ValueUpdates takes the head of
    /// its matching per-stat list.
    /// </summary>
    void ClearValueUpdates()
    {
        m_MaxHealthUpdates.Clear();
        m_HealthUpdates.Clear();
        m_ShieldUpdates.Clear();
        m_ValueUpdates.Clear();
    }

    /// <summary>
    /// New values are compared with the last queued target, or the stored value if nothing is
    /// queued, so a change is queued only once.
    /// </summary>
    void UpdateValues()
    {
        if (m_BattleCharacter == null)
        {
            Debug.LogError("DMHealthBar.UpdateValues: Trying to update values on a null battle character.", null);
            return;
        }
        else if (m_BattleCharacter.character == null)
        {
            Debug.LogError("DMHealthBar.UpdateValues: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
            return;
        }

        // Asks for a redraw when the character was or is in preview, so the frame that leaves
        // preview also redraws.
        m_DisplayUpdateNeeded = (m_InPreview || m_BattleCharacter.character.InPreview());
        m_InPreview = m_BattleCharacter.character.InPreview();

        if (!m_InPreview)
        {
            float lastMaxHealthUpdate = m_MaxHealthUpdates.Count > 0 ? m_MaxHealthUpdates[m_MaxHealthUpdates.Count - 1] : m_MaxHealth;
            float lastHealthUpdate = m_HealthUpdates.Count > 0 ? m_HealthUpdates[m_HealthUpdates.Count - 1] : m_Health;
            float lastShieldUpdate = m_ShieldUpdates.Count > 0 ? m_ShieldUpdates[m_ShieldUpdates.Count - 1] : m_Shield;

            float maxHealth;
            float health;
            float shield;

            if (m_BattleCharacter.character.isGuildTitan)
            {
                CalculateCurrentTitanValues(out maxHealth, out health, out shield);
            }
            else
            {
                maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1.0f);
                health = Mathf.Max(m_BattleCharacter.character.hp, 0.0f);
                shield = Mathf.Max(m_BattleCharacter.character.shield, 0.0f);
            }

            // Shield, max health and health are queued in that order and eased one at a time in
            // that same order, so health eases on from where the max-health step rescaled it; a
            // max-health change always queues health too, even when health itself is unchanged.
            if (!Util.Approximately(shield, lastShieldUpdate))
            {
                m_ShieldUpdates.Add(shield);
                m_ValueUpdates.Add(ValueUpdate.Shield);
            }

            if (!Util.Approximately(maxHealth, lastMaxHealthUpdate))
            {
                m_MaxHealthUpdates.Add(maxHealth);
                m_ValueUpdates.Add(ValueUpdate.MaxHealth);
            }

            if (!Util.Approximately(health, lastHealthUpdate) || !Util.Approximately(maxHealth, lastMaxHealthUpdate))
            {
                m_HealthUpdates.Add(health);
                m_ValueUpdates.Add(ValueUpdate.Health);
            }
        }
    }

    /// <summary>
    /// The timer advances by frame time, and the curve-shaped percent picks a value between the
    /// stored endpoints.
    /// </summary>
    void LerpValues()
    {
        // Lerp the current stat.
        if (m_ValueUpdate != ValueUpdate.None)
        {
            m_DisplayUpdateNeeded = true;
            m_LerpTimer += Time.deltaTime;

            float percent = Mathf.Clamp01(m_LerpTimer / m_LerpDuration);
            float value = Mathf.Lerp(m_FromValue, m_ToValue, m_LerpCurve.Evaluate(percent));

            if (m_ValueUpdate == ValueUpdate.MaxHealth)
            {
                // Max health eases on the same curve as the rescaled health, so the fill ratio
                // stays the same during this step.
                m_MaxHealth = Mathf.Lerp(m_FromMaxHealth, m_ToMaxHealth, m_LerpCurve.Evaluate(percent));
                m_Health = value;
            }
            else if (m_ValueUpdate == ValueUpdate.Health)
            {
                m_Health = value;
            }
            else if (m_ValueUpdate == ValueUpdate.Shield)
            {
                m_Shield = value;
            }

            // The step ends only once the timer passes the duration, after a frame that has
            // already written the final value; the next stat can start in the same frame.
            if (m_LerpTimer > m_LerpDuration)
            {
                m_ValueUpdate = ValueUpdate.None;
            }
        }

        // Get the next stat to lerp if we're not lerping any stat.
        if ((m_ValueUpdates.Count > 0) && (m_ValueUpdate == ValueUpdate.None))
        {
            // The kind is taken from the front of the order queue, and the matching per-stat list
            // gives its target.
            m_ValueUpdate = m_ValueUpdates[0];
            m_ValueUpdates.RemoveAt(0);

            if (m_ValueUpdate == ValueUpdate.MaxHealth)
            {
                m_FromMaxHealth = m_MaxHealth;
                m_ToMaxHealth = m_MaxHealthUpdates[0];

                m_FromValue = m_Health;
                // Health is rescaled to keep its ratio: 500 of 1000 with a new max of 2000 targets
                // 1000, and never less than 1. A queued health step then eases on from this value.
                m_ToValue = Mathf.Max(Mathf.RoundToInt(m_ToMaxHealth * m_Health / m_MaxHealth), 1.0f);

                m_MaxHealthUpdates.RemoveAt(0);
            }
            else if (m_ValueUpdate == ValueUpdate.Health)
            {
                m_FromValue = m_Health;
                m_ToValue = m_HealthUpdates[0];

                m_HealthUpdates.RemoveAt(0);
            }
            else if (m_ValueUpdate == ValueUpdate.Shield)
            {
                m_FromValue = m_Shield;
                m_ToValue = m_ShieldUpdates[0];

                m_ShieldUpdates.RemoveAt(0);
            }

            // The duration uses the max health before this step, which for a max-health step is
            // the old max.
            m_LerpDuration = Mathf.Min(Mathf.Abs(m_ToValue - m_FromValue) / m_MaxHealth / LERP_RATE, MAX_LERP_DURATION);
            m_LerpTimer = 0.0f;
        }
    }

    /// <summary>
    /// Amounts are fractions of the bar's width. The epsilon pulls both ends slightly inward, the
    /// fill covers the span between them, and the bar's x position is moved to the start fraction
    /// times its width. It always shows the bar.
    /// </summary>
    void PositionAndFillBar(Image bar, float fromAmount, float toAmount)
    {
        fromAmount = Mathf.Clamp01(fromAmount + Util.SUPER_LOW_PRECISION_EPSILON);
        toAmount = Mathf.Clamp01(toAmount - Util.SUPER_LOW_PRECISION_EPSILON);

        bar.gameObject.SetActive(true);
        bar.fillAmount = Mathf.Clamp01(toAmount - fromAmount);

        RectTransform barRect = bar.GetComponent<RectTransform>();
        barRect.anchoredPosition = new Vector2(Mathf.Clamp01(fromAmount) * barRect.sizeDelta.x, barRect.anchoredPosition.y);
    }

    /// <summary>
    /// In preview, titans keep the eased phase-based max, since their own maxHP is not on the same
    /// scale.
    /// </summary>
    float GetDisplayMaxHealth()
    {
        if (m_BattleCharacter.character.InPreview()
             && !m_BattleCharacter.character.isGuildTitan)
        {
            return m_BattleCharacter.character.maxHP;
        }
        else
        {
            return m_MaxHealth;
        }
    }

    /// <summary>
    /// A titan's preview subtracts the previewed damage from the eased phase health rather than
    /// reading the character's hp.
    /// </summary>
    float GetDisplayHealth()
    {
        if (m_BattleCharacter.character.InPreview())
        {
            if (m_BattleCharacter.character.isGuildTitan)
            {
                return m_Health - m_BattleCharacter.character.GetDamagePreview();
            }
            else
            {
                return m_BattleCharacter.character.hp;
            }
        }
        else
        {
            return m_Health;
        }
    }

    /// <summary>
    /// Shield preview is read from the character only in preview; otherwise the eased shield is
    /// shown.
    /// </summary>
    float GetDisplayShield()
    {
        if (m_BattleCharacter.character.InPreview())
        {
            return m_BattleCharacter.character.GetShieldPreview();
        }
        else
        {
            return m_Shield;
        }
    }

    /// <summary>
    /// Every amount is a fraction of displayMaxHealth, and the health bar is drawn last from the
    /// chosen start and end. With a shield, the shield bar fills from 0 and the health bar starts
    /// where the shield ends, or where the current shield ends during a damage preview. A damage
    /// preview marks the lost span, and a heal preview marks the gained span starting after the
    /// larger of shield end and current health.
    /// </summary>
    void UpdateBars(float displayMaxHealth, float displayHealth, float displayShield)
    {
        float damageBarFromAmount = 0.0f;
        float damageBarToAmount = displayHealth / displayMaxHealth;
        float shieldBarFromAmount = 0.0f;
        float shieldBarToAmount = displayShield / displayMaxHealth;
        float healFromAmount = displayHealth / displayMaxHealth;
        float healToAmount = m_Health / displayMaxHealth;
        float glowBarFromAmount = Mathf.Max(shieldBarToAmount, (m_Health / displayMaxHealth));
        float glowBarToAmount = displayHealth / displayMaxHealth;

        if (m_IsShieldPreview)
        {
            healFromAmount = (displayShield / displayMaxHealth);
            healToAmount = (m_Shield / displayMaxHealth);

            if (!m_IsDamagePreview)
            {
                damageBarFromAmount = shieldBarToAmount;
            }
            else
            {
                damageBarFromAmount = healToAmount;
            }

            PositionAndFillBar(m_ShieldBar, shieldBarFromAmount, shieldBarToAmount);
        }
        else
        {
            m_ShieldBar.gameObject.SetActive(false);
        }

        if (m_IsDamagePreview)
        {
            // Without a shield, the health bar ends at the previewed health, so the damage bar
            // shows the part that would be lost.
            if (!m_IsShieldPreview)
            {
                damageBarToAmount = healFromAmount;
            }

            PositionAndFillBar(m_DamageBar, healFromAmount, healToAmount);
            PositionAndFillBar(m_GlowBar, healFromAmount, healToAmount);
            UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_DamageGlowColour, m_GlowBar.color.a));

            m_HealBar.gameObject.SetActive(false);
        }
        else if (m_IsHealPreview)
        {
            PositionAndFillBar(m_HealBar, glowBarFromAmount, glowBarToAmount);
            PositionAndFillBar(m_GlowBar, glowBarFromAmount, glowBarToAmount);
            UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_HealGlowColour, m_GlowBar.color.a));

            m_DamageBar.gameObject.SetActive(false);
        }
        else
        {
            m_DamageBar.gameObject.SetActive(false);
            m_HealBar.gameObject.SetActive(false);
            m_GlowBar.gameObject.SetActive(false);
        }

        PositionAndFillBar(m_HealthBar, damageBarFromAmount, damageBarToAmount);
    }

    /// <summary>
    /// {0} is health plus shield and {1} is max health. For health colour, damage wins over heal
    /// and heal over shield. A blocked revive replaces the numbers with text.
    /// </summary>
    void UpdateText(float displayMaxHealth, float displayHealth, float displayShield)
    {
        string healthFormat = "{0}";
        string maxHealthFormat = "{1}";

        if (m_IsMaxHealthReducedPreview)
        {
            maxHealthFormat = Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{1}</color>");
        }
        else if (m_IsMaxHealthIncreasedPreview)
        {
            maxHealthFormat = Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{1}</color>");
        }

        if (m_IsDamagePreview)
        {
            healthFormat = Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{0}</color>");
        }
        else if (m_IsHealPreview)
        {
            healthFormat = Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{0}</color>");
        }
        else if (m_IsShieldPreview)
        {
            healthFormat = Str.Build("<color=", ColorConstants.shieldStatTextBlueHex, ">{0}</color>");
        }

        if (m_HealthText != null)
        {
            if (m_BattleCharacter.character.IsRevivedBlockedPreview())
            {
                LocUtil.AssignText(m_HealthText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ReviveBlocked.ToUpper());
            }
            else
            {
                // The epsilon is subtracted before rounding up, so a value a float error above a
                // whole number is not shown one higher.
                LocUtil.AssignText(m_HealthText, string.Format(Str.Build(healthFormat, "/", maxHealthFormat), GameUtil.FormatNumber(Mathf.CeilToInt(displayHealth + displayShield - Util.LOW_PRECISION_EPSILON)),
                    GameUtil.FormatNumber(Mathf.CeilToInt(displayMaxHealth - Util.EPSILON))));
            }
        }
    }

    /// <summary>
    /// The preview flags compare the previewed values with the eased ones, and they must be set
    /// before UpdateBars and UpdateText, which read them.
    /// </summary>
    void UpdateDisplay()
    {
        float displayMaxHealth = GetDisplayMaxHealth();
        float displayHealth = GetDisplayHealth();
        float displayShield = GetDisplayShield();

        m_IsMaxHealthReducedPreview = displayMaxHealth < m_MaxHealth - Util.LOW_PRECISION_EPSILON;
        m_IsMaxHealthIncreasedPreview = displayMaxHealth > m_MaxHealth + Util.LOW_PRECISION_EPSILON;
        m_IsDamagePreview = (displayHealth + displayShield < m_Health + m_Shield - Util.LOW_PRECISION_EPSILON);
        m_IsHealPreview = displayHealth > m_Health + Util.LOW_PRECISION_EPSILON;
        // Any shield at all turns the shield layout on, even outside preview.
        m_IsShieldPreview = !Character.IsStatValueZero(displayShield);

        UpdateBars(displayMaxHealth, displayHealth, displayShield);
        UpdateText(displayMaxHealth, displayHealth, displayShield);
    }

    /// <summary>
    /// Picks up changes made while the component was disabled; the redraw waits for the next Update
    /// that sets the flag.
    /// </summary>
    void OnEnable()
    {
        if (m_BattleCharacter != null)
        {
            UpdateValues();
        }
    }

    /// <summary>
    /// The order matters: queue new targets, ease, then redraw only when easing or a preview change
    /// set the flag.
    /// </summary>
    void Update()
    {
        if (m_BattleCharacter == null)
        {
            return;
        }

        if (m_BattleCharacter.IsValueUpdateRequired())
        {
            UpdateValues();
        }

        LerpValues();

        if (m_DisplayUpdateNeeded)
        {
            m_DisplayUpdateNeeded = false;

            if (m_BattleCharacter != null)
            {
                UpdateDisplay();
            }
        }
    }
}
