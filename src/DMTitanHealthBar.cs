/*
 * Overrides the DMHealthBar hooks for a raid titan. When raid data is present, the bar measures
 * progress toward the next raid phase goal instead of the titan's own hit points. The displayed
 * health is the amount still left to reach that goal, so the filled bar and the text show the
 * damage already done.
 */
using UnityEngine;
using Core;

public class DMTitanHealthBar : DMHealthBar
{
    protected override void GetCurrentValues(out float maxHealth, out float health, out float shield)
    {
        // These are the fallback values when no raid or phase data exists; maxHealth is at least
        // 1, so the divisions in UpdateBars have a non-zero divisor.
        maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1f);
        health = Mathf.Max(m_BattleCharacter.character.hp, 0f);
        shield = 0;

        if (BattleInitData.raidEvent == null)
        {
            // This isn't good
            return;
        }

        // Progress is the event's stored total plus the damage dealt to the boss in this battle.
        long currentProgress = BattleInitData.raidEvent.GetCurrentProgress() + BattleManager.Instance().GetBossDamageDealt();
        bool isFinalPhase = GSRaidEventPhase.IsFinalPhaseFromProgress(BattleInitData.eventID, currentProgress);
        GSRaidEventPhase currentPhase = GSRaidEventPhase.GetPhaseFromProgress(BattleInitData.eventID, currentProgress);
        GSRaidEventPhase nextPhase = GSRaidEventPhase.GetNextPhaseFromProgress(BattleInitData.eventID, currentProgress);

        if (currentPhase == null || currentPhase.ProgressionEventGoal == null ||
            nextPhase == null || nextPhase.ProgressionEventGoal == null)
        {
            // No phase information
            return;
        }

        // For example, a next goal of 1,000,000 with progress 400,000 gives max 1,000,000 and
        // health 600,000. Health is not clamped, so progress past the goal gives a negative value.
        maxHealth = nextPhase.ProgressionEventGoal.requiredCount;
        health = maxHealth - currentProgress;
    }

    protected override void GetDisplayValues(out float maxHealth, out float health, out float shield)
    {
        maxHealth = m_MaxHealth;
        // While previewing, the previewed damage comes off the stored health, so the bar and text
        // show the result ahead of time.
        health = m_BattleCharacter.character.InPreview() ? m_Health - m_BattleCharacter.character.GetDamagePreview() : m_Health;
        shield = 0;
    }

    protected override void UpdateBars(float displayMaxHealth, float displayHealth, float displayShield)
    {
        float healthAnchor = 0.0f;
        // This is the fraction of the goal already reached; for example, max 100 with display
        // health 60 gives 0.4. The health bar fills from 0 to this point.
        float damageEnd = (displayMaxHealth - displayHealth) / displayMaxHealth;

        // This is the anchor point for the damage and glow bar
        float damageAnchor = (displayMaxHealth - m_Health) / displayMaxHealth;
        // This is the anchor end point for the health bar.
        float healthEnd = (displayMaxHealth - displayHealth) / displayMaxHealth;

        // Shields aren't implemented on titans so just disable them
        m_ShieldBar.gameObject.SetActive(false);
        m_HealBar.gameObject.SetActive(false);

        if (m_IsDamagePreview)
        {
            PositionAndFillBar(m_DamageBar, damageAnchor, healthEnd);
            PositionAndFillBar(m_GlowBar, damageAnchor, healthEnd);
            // damageAnchor uses m_Health before the preview. For example, max 100, m_Health 80 and
            // display health 60 give a span from 0.2 to 0.4, which covers the 20 previewed damage.
            UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_DamageGlowColour, m_GlowBar.color.a));
        }
        else
        {
            m_DamageBar.gameObject.SetActive(false);
        }

        PositionAndFillBar(m_HealthBar, healthAnchor, damageEnd);
    }

    protected override void UpdateText(float displayMaxHealth, float displayHealth, float displayShield)
    {
        string healthText = "{0}";
        string maxHealthText = "{1}";

        // Color text if a modifier is being previewed
        if (m_IsMaxHealthReducedPreview)
        {
            // "{1}" is passed in as an argument, so it survives this Format as a placeholder for
            // the outer Format below.
            maxHealthText = string.Format("<color={0}>{1}</color>", ColorConstants.negativeStatTextRedHex, "{1}");
        }
        else if (m_IsMaxHealthIncreasedPreview)
        {
            maxHealthText = string.Format("<color={0}>{1}</color>", ColorConstants.positiveStatTextGreenHex, "{1}");
        }

        if (m_IsDamagePreview)
        {
            healthText = string.Format("<color={0}>{1}</color>", ColorConstants.negativeStatTextRedHex, "{0}");
        }

        if (m_HealthText != null)
        {
            // A blocked revive preview replaces the numbers with a single label.
            if (m_BattleCharacter.character.IsRevivedBlockedPreview())
            {
                LocUtil.AssignText(m_HealthText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ReviveBlocked.ToUpper());
            }
            else
            {
                // The first number is the progress and the second is the goal. The upward nudge on
                // progress and the downward nudge on the goal stop float noise from landing one
                // off after rounding up.
                LocUtil.AssignText(m_HealthText, string.Format(healthText + "/" + maxHealthText,
                    GameUtil.FormatNumber(Mathf.CeilToInt(displayMaxHealth - displayHealth + Util.LOW_PRECISION_EPSILON)),
                    GameUtil.FormatNumber(Mathf.CeilToInt(displayMaxHealth - Util.EPSILON))));
            }
        }
    }
}
