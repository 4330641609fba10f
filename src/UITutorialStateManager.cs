/*
 * Tracks tutorial state for each UI element type: enabled, glowing, and indicated with optional
 * text, held in memory, plus a seen flag kept in PlayerPrefs. Handlers register under every type
 * in their MyUITypes through CheckIn and leave through CheckOut. Each setter updates the stored
 * state first, then forwards the new value to every handler registered for that type, dropping
 * null entries as it finds them. CheckIn does not send current state, so a newly registered
 * handler has to query it through the Is methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITutorialStateManager : Singleton<UITutorialStateManager>
{
    // PlayerPrefs
    private static readonly string SEEN_PREFKEY = "TutorialSeen_";
    /// <summary>
    /// Only these types can read as unseen; IsSeen returns true for any other type.
    /// </summary>
    private static readonly HashSet<UITutorialType> NEEDS_TO_BE_SEEN = new HashSet<UITutorialType>()
    {
        UITutorialType.Village_ButtonShop,
        UITutorialType.Village_ButtonArena,
        UITutorialType.Village_ButtonGuild,
        UITutorialType.Village_ButtonSummon,
        UITutorialType.Village_ButtonHeroes,
        UITutorialType.Village_ButtonWorld,
        UITutorialType.Village_ButtonGoals,
        UITutorialType.Village_ButtonMail,
        UITutorialType.Village_ButtonOptions,
        UITutorialType.Village_ButtonQuests,
        UITutorialType.Village_ButtonPortal,
        UITutorialType.Village_TopUI,
    };

    // Instance variables
    private HashSet<UITutorialType> m_EnabledObjects = new HashSet<UITutorialType>();
    private HashSet<UITutorialType> m_GlowingObjects = new HashSet<UITutorialType>();
    private Dictionary<UITutorialType, string> m_IndicatedObjects = new Dictionary<UITutorialType, string>();

    /// <summary>
    /// Keys are added on first CheckIn and never removed; CheckOut only empties the lists.
    /// </summary>
    private Dictionary<UITutorialType, List<UITutorialStateHandler>> m_Handlers = new Dictionary<UITutorialType, List<UITutorialStateHandler>>();

    /**
     * Check-in and check-out methods for handler registration
    **/

    public void CheckIn(UITutorialStateHandler handler)
    {
        // The Contains check stops a handler being added twice under one type, so each change
        // reaches it once per type.
        foreach (UITutorialType uiType in handler.MyUITypes)
        {
            if (!m_Handlers.ContainsKey(uiType))
            {
                m_Handlers.Add(uiType, new List<UITutorialStateHandler>());
            }
            if (!m_Handlers[uiType].Contains(handler))
            {
                m_Handlers[uiType].Add(handler);
            }
        }
    }

    /// <summary>
    /// Leaves the type's key in place even if its list becomes empty.
    /// </summary>
    public void CheckOut(UITutorialStateHandler handler)
    {
        foreach (UITutorialType uiType in handler.MyUITypes)
        {
            if (m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null && m_Handlers[uiType].Contains(handler))
            {
                m_Handlers[uiType].Remove(handler);
            }
        }
    }

    /**
     * Public read/write methods
    **/

    public bool IsSeen(UITutorialType uiType)
    {
        // True if intro progress reached the checkpoint count, the pref key for this type (for
        // example "TutorialSeen_Village_ButtonShop") holds 1, or the type is outside
        // NEEDS_TO_BE_SEEN. So Village_TopUI with flag 0 and progress below the count gives false.
        return IntroTutorialManager.GetIntroTutorialProgress() >= IntroTutorialManager.checkpointKeys.Keys.Count || PlayerPrefs.GetInt(SEEN_PREFKEY + uiType.ToString(), 0) == 1 || !NEEDS_TO_BE_SEEN.Contains(uiType);
    }

    public bool IsEnabled(UITutorialType uiType)
    {
        return m_EnabledObjects.Contains(uiType);
    }

    public bool IsGlowing(UITutorialType uiType)
    {
        return m_GlowingObjects.Contains(uiType);
    }

    public bool IsIndicated(UITutorialType uiType)
    {
        return m_IndicatedObjects.ContainsKey(uiType);
    }

    public string GetIndicationText(UITutorialType uiType)
    {
        // Gets indication text or null
        if (m_IndicatedObjects.ContainsKey(uiType))
        {
            return m_IndicatedObjects[uiType];
        }
        return null;
    }

    public void SetGlowing(UITutorialType uiType, bool glowing)
    {
        // Modify state
        if (glowing)
        {
            m_GlowingObjects.Add(uiType);
        }
        else
        {
            m_GlowingObjects.Remove(uiType);
        }
        // Push changes out
        if (m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null)
        {
            for (int i = 0; i < m_Handlers[uiType].Count; i++)
            {
                if (m_Handlers[uiType][i] == null)
                {
                    // The decrement keeps i on the element shifted into this slot: with [A, null,
                    // B], removing index 1 takes i back to 0, and the loop's increment then visits
                    // B at index 1.
                    m_Handlers[uiType].RemoveAt(i--);
                }
                else
                {
                    m_Handlers[uiType][i].SetGlowing(glowing);
                }
            }
        }
    }

    public void SetIndicated(UITutorialType uiType, bool indicated, string text = null)
    {
        // Modify state
        if (indicated)
        {
            // A null text still counts as indicated, because IsIndicated checks the key, while
            // GetIndicationText returns null for it.
            m_IndicatedObjects[uiType] = text;
        }
        else
        {
            m_IndicatedObjects.Remove(uiType);
        }
        // Push changes out
        if (m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null)
        {
            for (int i = 0; i < m_Handlers[uiType].Count; i++)
            {
                if (m_Handlers[uiType][i] == null)
                {
                    m_Handlers[uiType].RemoveAt(i--);
                }
                else
                {
                    m_Handlers[uiType][i].SetIndicated(indicated, text);
                }
            }
        }
    }

    /// <summary>
    /// With trySetActive false, only the stored state changes and no handler is told.
    /// </summary>
    public void SetEnabled(UITutorialType uiType, bool enabled, bool trySetActive)
    {
        // Modify state
        if (enabled)
        {
            // Enabling also marks the type seen for good; disabling later does not clear that
            // flag.
            PlayerPrefs.SetInt(SEEN_PREFKEY + uiType.ToString(), 1);
            m_EnabledObjects.Add(uiType);
        }
        else
        {
            m_EnabledObjects.Remove(uiType);
        }
        // Push changes out
        if (trySetActive && m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null)
        {
            for (int i = 0; i < m_Handlers[uiType].Count; i++)
            {
                if (m_Handlers[uiType][i] == null)
                {
                    m_Handlers[uiType].RemoveAt(i--);
                }
                else
                {
                    m_Handlers[uiType][i].SetInteractableState(enabled);
                }
            }
        }
    }
}
