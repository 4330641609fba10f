/*
 * Builds one status icon and its tooltip from a group of effects made by DMStatusBar, and keeps
 * the group so the bar can match and tint the panel later. The first effect decides the look. A
 * pet effect shows the caster's active pet, a titan effect shows the guild titan of the team it
 * applies to, and any other effect shows its effect-type icon with the group's descriptions
 * joined.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class DMStatusPanel : MonoBehaviour
{
    public void Initialize(List<Effect> statusEffects)
    {
        // The list is stored before it is checked, so GetStatusEffects returns what was passed
        // even when it is null or empty.
        m_StatusEffects = statusEffects;

        if (statusEffects == null || statusEffects.Count == 0)
        {
            Debug.LogError("No effects given");
            return;
        }

        Effect firstEffect = m_StatusEffects[0];

        // The count text is only set for Bleed groups, where a group of two or more shows its
        // size, for example "3".
        if (firstEffect.type == EffectType.Bleed)
        {
            if (statusEffects.Count > 1)
            {
                m_NumberOfEffectsTxt.gameObject.SetActive(true);
                m_NumberOfEffectsTxt.text = statusEffects.Count.ToString();
            }
            else
            {
                m_NumberOfEffectsTxt.gameObject.SetActive(false);
            }
        }

        if (firstEffect.isPetEffect)
        {
            Pet activePet = firstEffect.caster.character.activePet;
            m_SpriteSwapper.SetSprite(activePet.image, false);
            m_TooltipButton.SetCustomTooltipWithImage(
                activePet.localizedName.ToUpper(),
                firstEffect.tooltipTitle + "\n" +
                firstEffect.tooltipDescription + "\n" +
                firstEffect.tooltipDurationText,
                activePet.image);
        }
        else if (firstEffect.isTitanEffect)
        {
            GSGuildTitan titan = null;
            // The titan comes from the team the effect applies to: the current user's guild titan
            // for the hero team, otherwise the opponent's titan.
            if (firstEffect.applyTo.isHeroTeam)
            {
                titan = GSGuildTitan.ByID(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
            }
            else
            {
                titan = GSGuildTitan.ByID(BattleInitData.opponentGuildTitanInfo.titanID);
            }

            if (titan == null)
            {
                Debug.LogError("DMStatusPanel.Initialize: Cannot find guild titan with id \"" + BlitzHelper.currentUser.guild.guildInfo.guildTitanID + "\".");
            }
            else
            {
                m_SpriteSwapper.SetSprite(titan.statusIcon, false);
                m_TooltipButton.SetCustomTooltipWithImage(
                    titan.localizedName.ToUpper(),
                    firstEffect.sourceSkill.localizedDescription + "\n" +
                    firstEffect.tooltipDurationText,
                    titan.statusIcon);
            }
        }
        else
        {
            m_SpriteSwapper.SetSprite(firstEffect.effectType.iconImage, false);

            // True when any effect in the group has a duration text different from the first
            // effect's.
            bool diffDuration = m_StatusEffects.Any(x => x.tooltipDurationText != firstEffect.tooltipDurationText);

            string tooltipDescription = string.Empty;
            if (firstEffect.type != EffectType.Bleed)
            {
                // With two Buffs lasting "2 turns" and "3 turns" the text is "descA\n2
                // turns\ndescB\n3 turns"; when both last "2 turns" it is "descA\ndescB\n2 turns".
                foreach (Effect effect in m_StatusEffects)
                {
                    if (effect != firstEffect)
                    {
                        tooltipDescription += "\n";
                    }
                    tooltipDescription += effect.tooltipDescription + (diffDuration ? "\n" + effect.tooltipDurationText : string.Empty);
                }

                if (!diffDuration)
                {
                    tooltipDescription += "\n" + firstEffect.tooltipDurationText;
                }
            }
            else
            {
                // A Bleed tooltip shows only the first effect's text, since the stack size is
                // shown by the count text.
                tooltipDescription += firstEffect.tooltipDescription;

                tooltipDescription += "\n" + firstEffect.tooltipDurationText;
            }


            m_TooltipButton.SetCustomTooltipWithImage(firstEffect.tooltipTitle.ToUpper(), tooltipDescription, firstEffect.effectType.iconImage);
        }
    }

    public List<Effect> GetStatusEffects()
    {
        // Returns the same list instance passed to Initialize, which DMStatusBar uses to match
        // panels to groups.
        return m_StatusEffects;
    }
}
