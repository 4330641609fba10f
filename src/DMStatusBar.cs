/*
 * Shows a character's status effects as a row of panels, one panel per group of effects.
 * SetBattleCharacter binds a character and builds the panels. UpdateStatusEffects filters the
 * character's effects, groups them, removes panels it cannot match to a group and creates panels
 * for the groups left over. Update re-runs it when the shared filter toggle changes or when the
 * character asks for a value update, and OnEnable re-runs it on reactivation.
 * DisplayPotentialCleanse tints the live panels to preview a cleanse, and ClearPotentialCleanse
 * turns them back to white.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class DMStatusBar : MonoBehaviour
{
    /// <summary>
    /// Effect types that pass FilterStatusEffects while filtering is on; pet effects of any type
    /// also pass, and titan effects never do.
    /// </summary>
    private static List<EffectType> SHOWN_EFFECTS = new List<EffectType>()
    {
        EffectType.Buff, EffectType.Debuff, EffectType.Rage
    };

    /// <summary>
    /// Effects of these types share a panel with other effects of the same effectType; every other
    /// type gets a panel of its own.
    /// </summary>
    private static List<EffectType> COMBINED_EFFECTS = new List<EffectType>()
    {
        EffectType.Buff, EffectType.Debuff, EffectType.Resistance, EffectType.Shield, EffectType.Bleed
    };

    /// <summary>
    /// One toggle shared by every bar; each bar mirrors it into m_FilteringStatusEffects in Update,
    /// so flipping it rebuilds every bound bar on its next frame.
    /// </summary>
    public static bool s_FilterStatusEffects = true;

    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        // Clearing first destroys the previous character's panels, so the update that follows
        // builds every group from empty.
        ClearStatusEffects();
        gameObject.SetActive(true);
        m_BattleCharacter = battleCharacter;
        UpdateStatusEffects();
    }

    public void ClearBattleCharacter()
    {
        ClearStatusEffects();
        gameObject.SetActive(false);
        m_BattleCharacter = null;
    }

    public void DisplayPotentialCleanse(List<Effect> potentiallyRemovedEffects)
    {
        // Each panel is reset to white, turned red if none of its effects is cleansable, then
        // green if any is in the removal list; green is checked last, so it wins when both hold.
        foreach (DMStatusPanel dmStatusPanel in m_ActiveStatusPanels)
        {
            List<Effect> statusEffects = dmStatusPanel.GetStatusEffects();
            dmStatusPanel.m_SpriteSwapper.myImg.color = Color.white;

            if (!statusEffects.Any(x => x.isCleansable))
            {
                dmStatusPanel.m_SpriteSwapper.myImg.color = Color.red;
            }

            if (statusEffects.Any(x => potentiallyRemovedEffects.Contains(x)))
            {
                dmStatusPanel.m_SpriteSwapper.myImg.color = Color.green;
            }
        }
    }

    public void ClearPotentialCleanse()
    {
        foreach (DMStatusPanel dmStatusPanel in m_ActiveStatusPanels)
        {
            dmStatusPanel.m_SpriteSwapper.myImg.color = Color.white;
        }
    }

    /// <summary>
    /// Destroys at once with no zoop, and empties the list so no later loop touches the destroyed
    /// panels.
    /// </summary>
    private void ClearStatusEffects()
    {
        foreach (DMStatusPanel dmStatusPanel in m_ActiveStatusPanels)
        {
            Destroy(dmStatusPanel.gameObject);
        }

        m_ActiveStatusPanels.Clear();
    }

    private List<Effect> FilterStatusEffects(List<Effect> activeStatusEffects)
    {
        List<Effect> filteredStatusEffects = new List<Effect>(activeStatusEffects.Count);
        for (int i = 0; i < activeStatusEffects.Count; ++i)
        {
            // Don't add effects that aren't visible
            if (!activeStatusEffects[i].isVisible)
            {
                continue;
            }

            // Filtering applies only while the mirrored toggle is on and m_DontFilter is off; with
            // filtering off every visible effect passes, titan effects included.
            bool shouldFilter = !m_DontFilter && m_FilteringStatusEffects;
            // For example, with filtering on a visible Debuff passes, a visible Shield is dropped,
            // a pet effect of any type passes, and a titan effect is dropped even when its type is
            // Buff.
            bool isIncludedEffect = (SHOWN_EFFECTS.Contains(activeStatusEffects[i].type) ||
                                     (activeStatusEffects[i].isPetEffect)) &&
                                     !activeStatusEffects[i].isTitanEffect;

            if (!shouldFilter || isIncludedEffect)
            {
                filteredStatusEffects.Add(activeStatusEffects[i]);
            }
        }

        return filteredStatusEffects;
    }

    private List<List<Effect>> GroupStatusEffects(List<Effect> activeStatusEffects)
    {
        List<List<Effect>> groupedStatusEffects = new List<List<Effect>>(20);
        List<Effect> petEffects = new List<Effect>(5);
        List<Effect> titanEffects = new List<Effect>(5);
        // Pet and titan effects skip the type grouping and each end up in one shared group,
        // whatever their types.
        for (int i = 0; i < activeStatusEffects.Count; ++i)
        {
            // Pets and titans find their own list
            if (activeStatusEffects[i].isPetEffect)
            {
                petEffects.Add(activeStatusEffects[i]);
                continue;
            }
            else if (activeStatusEffects[i].isTitanEffect)
            {
                titanEffects.Add(activeStatusEffects[i]);
                continue;
            }

            // The type list is matched on type, but groups are matched on effectType. For example,
            // two Bleed effects with the same effectType share a group of two, while two Rage
            // effects give two groups of one.
            if (COMBINED_EFFECTS.Contains(activeStatusEffects[i].type))
            {
                bool tooltipAdded = false;
                for (int j = 0; j < groupedStatusEffects.Count; ++j)
                {
                    // A group is identified by its first element, and the scan does not stop at
                    // the first match.
                    if (activeStatusEffects[i].effectType == groupedStatusEffects[j][0].effectType)
                    {
                        tooltipAdded = true;
                        groupedStatusEffects[j].Add(activeStatusEffects[i]);
                    }
                }

                if (!tooltipAdded)
                {
                    groupedStatusEffects.Add(new List<Effect>(5) { activeStatusEffects[i] });
                }
            }
            else
            {
                groupedStatusEffects.Add(new List<Effect>(5) { activeStatusEffects[i] });
            }
        }

        // Pet and titan effects should always come first
        if (titanEffects.Count > 0)
        {
            // Titans are inserted at 0 before pets, so the final order is the pet group, the titan
            // group, then the rest in effect order.
            groupedStatusEffects.Insert(0, titanEffects);
        }
        if (petEffects.Count > 0)
        {
            groupedStatusEffects.Insert(0, petEffects);
        }

        return groupedStatusEffects;
    }

    private void UpdateStatusEffects()
    {
        // Both guards log and return without touching the panels.
        if (m_BattleCharacter == null)
        {
            Debug.LogError("DMStatusBar.UpdateStatusEffects: Trying to update status effects on a null battle character.");
            return;
        }
        else if (m_BattleCharacter.character == null)
        {
            Debug.LogError("DMStatusBar.UpdateStatusEffects: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
            return;
        }

        List<Effect> filteredStatusEffects = FilterStatusEffects(m_BattleCharacter.character.GetAllEffects(true));
        List<List<Effect>> groupedEffects = GroupStatusEffects(filteredStatusEffects);

        // Remove inactive effects
        for (int i = 0; i < m_ActiveStatusPanels.Count; ++i)
        {
            // A panel is kept when its own list is found in groupedEffects; otherwise it is
            // removed.
            DMStatusPanel statusPanel = m_ActiveStatusPanels[i];
            List<Effect> effects = statusPanel.GetStatusEffects();
            if (!groupedEffects.Contains(effects))
            {
                if (gameObject.activeInHierarchy)
                {
                    // An active bar zooms the panel out and destroys it in the callback; an
                    // inactive bar cannot play the animation, so it destroys the panel at once.
                    // Either way the panel leaves the list now, so the cleanse tinting no longer
                    // reaches it.
                    ZoopAnimation.StartZoop(statusPanel.gameObject, false, delegate
                    {
                        Destroy(statusPanel.gameObject);
                    });
                }
                else
                {
                    Destroy(statusPanel.gameObject);
                }
                m_ActiveStatusPanels.RemoveAt(i);
                // Stepping back keeps the index on the element that shifted into the removed slot.
                i--;
            }
            else
            {
                // Dropping the matched group means only unmatched groups reach the add loop below.
                groupedEffects.Remove(effects);
            }
        }

        // Add new effects
        foreach (List<Effect> statusEffects in groupedEffects)
        {
            DMStatusPanel newStatusPanel = GameObject.Instantiate(m_StatusPanelPrefab);
            m_ActiveStatusPanels.Add(newStatusPanel);
            newStatusPanel.Initialize(statusEffects);
            // Passing false keeps the prefab's local layout instead of its world position.
            newStatusPanel.transform.SetParent(m_StatusPanelParent, false);
            if (gameObject.activeInHierarchy)
            {
                // The panel starts hidden so the zoop can bring it in; on an inactive bar it is
                // simply switched on.
                newStatusPanel.gameObject.SetActive(false);
                ZoopAnimation.StartZoop(newStatusPanel.gameObject, true, null);
            }
            else
            {
                newStatusPanel.gameObject.SetActive(true);
            }
        }

        if (m_StatusPanelParent != null)
        {
            // Re-run after panels are added or removed, so their positions follow the new count.
            m_StatusPanelParent.GetComponent<Core.UI.UILayout>().ApplyLayout();
        }
    }

    private void OnEnable()
    {
        // Refreshes panels that changed while the bar was disabled; an unbound bar is skipped,
        // since UpdateStatusEffects would only log an error.
        if (m_BattleCharacter != null)
        {
            UpdateStatusEffects();
        }
    }

    private void Update()
    {
        if (m_BattleCharacter == null)
        {
            return;
        }

        if (m_FilteringStatusEffects != s_FilterStatusEffects)
        {
            m_FilteringStatusEffects = s_FilterStatusEffects;
            UpdateStatusEffects();
        }

        // This check runs even after the toggle branch, so both can rebuild in one frame.
        if (m_BattleCharacter.IsValueUpdateRequired())
        {
            UpdateStatusEffects();
        }
    }
}
