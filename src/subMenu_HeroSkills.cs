/*
 * Shows a character's skills as list items and opens a skill info popup for a clicked item. Setup
 * rebuilds the items and may run tutorial stories. It gives an empty popup a first skill and
 * refreshes a popup that is already open. Awake wires every item's button once, and OnDisable
 * closes the popup.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class subMenu_HeroSkills : MonoBehaviour
{
	public void Setup(Character character)
	{
		m_Character = character;
		SetupSkillListItems();
		if (!IntroTutorialManager.isTutorial)
		{
			string tutorialName = "Hero Skills";
			// The awakening story is considered only inside the Hero Skills story callback, and
			// only when the user's level is above the unlock level for that feature.
			StoryDB.DoTutorialStoryIfNotDone(tutorialName, delegate
			{
				if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero awakening"))
				{
					StoryDB.DoTutorialStoryIfNotDone("Awakening", null);
				}
			});
		}
		if (m_SkillInfoPopup.m_Character == null)
		{
			m_SkillInfoPopup.m_Character = m_Character;
			if (m_SkillListItems.Length > 0)
			{
				m_SkillInfoPopup.m_Skill = m_SkillListItems[0].m_Skill;
			}
		}
		// The popup is refreshed only when it is visible, not mid-upgrade, and showing this same
		// unit.
		if (m_SkillInfoPopup.gameObject.activeSelf && !m_SkillInfoPopup.m_PlayingUpgradeSequence && character.unitID == m_SkillInfoPopup.m_Character.unitID)
		{
			m_SkillInfoPopup.OpenPopup(character, m_SkillInfoPopup.m_Skill);
		}
		base.gameObject.SetActive(true);
	}

	public listItem_Skill GetLevelableSkillListItem()
	{
		if (m_SkillListItems == null)
		{
			return null;
		}
		listItem_Skill[] skillListItems = m_SkillListItems;
		foreach (listItem_Skill listItem_Skill in skillListItems)
		{
			if (listItem_Skill.IsAvailable)
			{
				return listItem_Skill;
			}
		}
		return null;
	}

	public void TutorialUnlockSpecificSkill(string skillIDException)
	{
		for (int i = 0; i < m_SkillListItems.Length; i++)
		{
			if (m_SkillListItems[i].m_Skill == null || m_SkillListItems[i].m_Skill.skillID != skillIDException)
			{
				m_SkillListItems[i].GetComponent<UITutorialStateHandler>().SetUIType(UITutorialType.UNSET);
				UIDesaturater.SetDesaturated(m_SkillListItems[i].gameObject, true);
			}
			else
			{
				UIDesaturater.SetDesaturated(m_SkillListItems[i].gameObject, false);
			}
		}
	}

	public void ResetSkillTutorialStates()
	{
		for (int i = 0; i < m_SkillListItems.Length; i++)
		{
			m_SkillListItems[i].GetComponent<UITutorialStateHandler>().SetUIType(UITutorialType.HeroMenu_SkillListItem);
		}
	}

	private void SetupSkillListItems()
	{
		int itemIndex = 0;
		foreach (List<GSSkill> skillTiers in m_Character.visibleRawSkills.Values)
		{
			if (itemIndex >= m_SkillListItems.Length)
			{
				break;
			}
			// Tiers are sorted by awaken level, and the highest tier not above the character's
			// awakened level is shown. For tiers at 0, 2 and 4 with awakened level 3, the level 2
			// tier is chosen. If none qualifies, the lowest tier is used.
			skillTiers.Sort((GSSkill x, GSSkill y) => x.awakenLevel.CompareTo(y.awakenLevel));
			GSSkill staticSkill = skillTiers.FindLast((GSSkill x) => x.awakenLevel <= m_Character.awakenedLevel);
			if (staticSkill == null)
			{
				staticSkill = skillTiers[0];
			}
			Skill skill = Skill.FromStaticSkill(staticSkill, m_Character, -1);
			m_SkillListItems[itemIndex].Setup(m_Character, skill);
			itemIndex++;
		}
		// Items beyond the number of skills are set up with nulls.
		for (int i = itemIndex; i < m_SkillListItems.Length; i++)
		{
			m_SkillListItems[i].Setup(null, null);
		}
	}

	private void Awake()
	{
		for (int i = 0; i < m_SkillListItems.Length; i++)
		{
			// Copying the loop index gives each listener its own item rather than the final value
			// of i.
			int index = i;
			m_SkillListItems[index].m_Button.onClick.AddListener(delegate
			{
				m_SkillInfoPopup.OpenPopup(m_Character, m_SkillListItems[index].m_Skill);
				for (int j = 0; j < m_SkillListItems.Length; j++)
				{
					m_SkillListItems[j].SetHighlightState(false);
				}
				m_SkillListItems[index].SetHighlightState(true);
			});
		}
	}

	private void OnDisable()
	{
		m_SkillInfoPopup.ButtonClosePopup();
		m_SkillInfoPopup.gameObject.SetActive(false);
	}
}
