/*
 * Singleton registry of tutorial UI state keyed by UITutorialType: enabled and glowing sets,
 * indicated types with their text, and the handlers registered for each type. Handlers join and
 * leave through CheckIn and CheckOut. SetGlowing, SetIndicated and SetEnabled update the stored
 * state and push the change to live handlers, pruning destroyed ones as they go. IsSeen combines
 * tutorial progress, a PlayerPrefs flag written by SetEnabled, and NEEDS_TO_BE_SEEN.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public partial class UITutorialStateManager : Singleton<UITutorialStateManager>{

	/// <summary>
	/// The type name is appended to this prefix, giving keys such as
	/// "TutorialSeen_Village_ButtonShop".
	/// </summary>
	public static string SEEN_PREFKEY = "TutorialSeen_";
	/// <summary>
	/// Only these types can start unseen; every other type always counts as seen.
	/// </summary>
	public static HashSet<UITutorialType> NEEDS_TO_BE_SEEN = new HashSet<UITutorialType>()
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
	// ***************************************************** //
	public UITutorialStateManager()
	{
		m_EnabledObjects = new HashSet<UITutorialType>();
		m_GlowingObjects = new HashSet<UITutorialType>();
		m_IndicatedObjects = new Dictionary<UITutorialType, string>();
		m_Handlers = new Dictionary<UITutorialType, List<UITutorialStateHandler>>();
	}

	public void CheckIn(UITutorialStateHandler handler)
	{
		// A handler with several types is added to each type's list; the Contains check stops
		// repeat check-ins from adding duplicates.
		foreach(UITutorialType type in handler.MyUITypes)
		{
			if(!m_Handlers.ContainsKey(type))
			{
				m_Handlers.Add(type, new List<UITutorialStateHandler>());
			}
			if(!m_Handlers[type].Contains(handler))
			{
				m_Handlers[type].Add(handler);
			}
		}
	}

	public void CheckOut(UITutorialStateHandler handler)
	{
		foreach (UITutorialType type in handler.MyUITypes)
		{
			if (m_Handlers.ContainsKey(type) && m_Handlers[type] != null && m_Handlers[type].Contains(handler))
			{
				m_Handlers[type].Remove(handler);
			}
		}
	}

	public bool IsSeen(UITutorialType uiType)
	{
		// A type counts as seen once progress reaches the number of checkpoint keys, once its flag
		// is 1, or whenever it is not tracked at all.
		return IntroTutorialManager.GetIntroTutorialProgress() >= IntroTutorialManager.checkpointKeys.Keys.Count || 
			PlayerPrefs.GetInt(SEEN_PREFKEY + uiType.ToString(), 0) == 1 ||
			!NEEDS_TO_BE_SEEN.Contains(uiType);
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
		if(m_IndicatedObjects.ContainsKey(uiType)) {
			return m_IndicatedObjects[uiType];
		}
		return null;
	}

	public void SetGlowing(UITutorialType uiType, bool glowing)
	{
		if(glowing) {
			m_GlowingObjects.Add(uiType);
		} else {
			m_GlowingObjects.Remove(uiType);
		}

		if(m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null) {
			for(int i = 0; i < m_Handlers[uiType].Count; ++i) {
				// The == null check is also true for destroyed Unity objects; removing the entry
				// and stepping i back keeps the loop on the next handler.
				if(m_Handlers[uiType][i] == null) {
					m_Handlers[uiType].RemoveAt(i);
					--i;
				} else {
					m_Handlers[uiType][i].SetGlowing(glowing);
				}
			}
		}
	}

	public void SetIndicated(UITutorialType uiType, bool indicated, string text = null)
	{
		if(indicated) {
			// The indexer overwrites any earlier text, and null text still counts as indicated
			// because IsIndicated checks only the key.
			m_IndicatedObjects[uiType] = text;
		} else {
			m_IndicatedObjects.Remove(uiType);
		}

		if(m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null) {
			for(int i = 0; i < m_Handlers[uiType].Count; ++i) {
				if(m_Handlers[uiType][i] == null) {
					m_Handlers[uiType].RemoveAt(i);
					--i;
				} else {
					m_Handlers[uiType][i].SetIndicated(indicated, text);
				}
			}
		}
	}

	public void SetEnabled(UITutorialType uiType, bool enabled, bool trySetActive)
	{
		if(enabled) {
			// Enabling a type marks it seen permanently in PlayerPrefs; disabling it does not
			// clear the flag.
			PlayerPrefs.SetInt(SEEN_PREFKEY + uiType.ToString(), 1);
			m_EnabledObjects.Add(uiType);
		} else {
			m_EnabledObjects.Remove(uiType);
		}

		// When trySetActive is false only the enabled set changes and the handlers are left as
		// they are.
		if(trySetActive && m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null) {
			for(int i = 0; i < m_Handlers[uiType].Count; ++i) {
				if(m_Handlers[uiType][i] == null) {
					m_Handlers[uiType].RemoveAt(i);
					--i;
				}
				else {
					m_Handlers[uiType][i].SetInteractableState(enabled);
				}
			}
		}
	}
}
