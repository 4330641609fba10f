/*
 * Gathers the distinct contextual tooltip definitions that apply to a skill's visible effects and
 * shows them together as a vertical stack of MultiTip instances. Setup must run first to fill
 * tooltipsToDisplay. DisplayTooltipsSimultaneously then reuses already-created MultiTips by
 * position, creates new ones from m_TooltipToInstantiate only when more are needed, and passes
 * each one the summed heights of the tips before it.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Used for displaying tooltips that explain effects and stats.
/// </summary>
public partial class ContextualTooltip : MonoBehaviour
{
    /// <summary>
    /// Finds all contextual tooltips necessary for the given skill by checking its effects.
    /// </summary>
    public void Setup(GSSkill givenSkill)
    {
        // The display list is rebuilt on each call, while created tooltips are kept across calls
        // for reuse.
        tooltipsToDisplay = new List<GSContextualTooltip>();
        if (m_InstantiatedTooltips == null)
        {
            m_InstantiatedTooltips = new List<MultiTip>();
        }
        m_CurrentSkill = givenSkill;

        // With a null skill, effectsForSkill keeps whatever it held before.
        if (m_CurrentSkill != null)
        {
            effectsForSkill = m_CurrentSkill.FindAllPossibleStaticEffects();
        }

        foreach (GSEffect effect in effectsForSkill)
        {
            if (!effect.isVisible)
            {
                continue;
            }

            // Definitions are looked up by effect type name, and the Contains check adds each
            // definition once even when several effects share a type.
            GSContextualTooltip tooltipToDisplay = GSContextualTooltip.GetContextualTooltipByID(effect.type.ToString());
            if (tooltipToDisplay != null)
            {
                if (!tooltipsToDisplay.Contains(tooltipToDisplay))
                {
                    tooltipsToDisplay.Add(tooltipToDisplay);
                }
            }
            else
            {
                // A Resistance effect with no entry of its own falls back to a tooltip keyed by
                // its resistance type name.
                if (effect.type == EffectType.Resistance)
                {
                    GSContextualTooltip resistanceTip = GSContextualTooltip.GetContextualTooltipByID(effect.resistanceType.ToString());
                    if (resistanceTip != null)
                    {
                        if (!tooltipsToDisplay.Contains(resistanceTip))
                        {
                            tooltipsToDisplay.Add(resistanceTip);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Displays all tooltips from Setup()
    /// </summary>
    public void DisplayTooltipsSimultaneously()
    {
        // Nothing is shown if Setup never ran or no prefab is assigned.
        if (tooltipsToDisplay != null && m_TooltipToInstantiate != null)
        {
            tooltipHeights.Clear();
            for (int i = 0; i < tooltipsToDisplay.Count; i++)
            {
                //If we have an existing child, reuse it.
                if (i < m_InstantiatedTooltips.Count)
                {
                    // This tip's vertical offset is the total height of the tips already opened;
                    // heights 40 and 60 put the third tip at 100. Each height is read after its
                    // OpenTooltip call.
                    float currentMaxHeightOfTips = 0;
                    for (int j = 0; j < tooltipHeights.Count; j++)
                    {
                        currentMaxHeightOfTips += tooltipHeights[j];
                    }
                    m_InstantiatedTooltips[i].OpenTooltip(tooltipsToDisplay[i].tooltipID, f_XOffset, f_YOffset, f_Spacing, currentMaxHeightOfTips, i);
                    RectTransform myRect = m_InstantiatedTooltips[i].m_RectTransform;
                    tooltipHeights.Add(myRect.rect.height);
                }
                else
                {
                    GameObject tempTooltip = Instantiate(m_TooltipToInstantiate);
                    MultiTip instantiatedTooltipToSet = tempTooltip.GetComponent<MultiTip>();
                    float currentMaxHeightOfTips = 0;
                    for (int j = 0; j < tooltipHeights.Count; j++)
                    {
                        currentMaxHeightOfTips += tooltipHeights[j];
                    }
                    instantiatedTooltipToSet.OpenTooltip(tooltipsToDisplay[i].tooltipID, f_XOffset, f_YOffset, f_Spacing, currentMaxHeightOfTips, i);
                    // Passing false keeps the new tip's local layout values rather than its world
                    // position.
                    instantiatedTooltipToSet.m_RectTransform.SetParent(m_ParentRect.transform, false);
                    m_InstantiatedTooltips.Add(instantiatedTooltipToSet);
                    RectTransform myRect = instantiatedTooltipToSet.m_RectTransform;
                    tooltipHeights.Add(myRect.rect.height);
                }
            }
        }
    }

}
