/*
 * Shows a popup for one talent node: its title, level, current and next-level effect text, lock
 * state, golden-rune cost and upgrade button state. It also sends upgrade requests to the server.
 * Initialize stores the node's data and calls Refresh, which repaints everything from those fields
 * and records m_CanAffordUpgrade for OnUpgradeClicked to read. On a successful server reply the
 * level goes up, UpdateTalent swaps m_Talent for the new level's entry, and both this popup and
 * the parent list are refreshed. m_UpgradePending blocks a second request while one is still
 * waiting for a reply.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_TalentInfoPopup : MonoBehaviour
{
	/// <summary>
	/// Row and column locate the node in the talent tree for the character's affinity. The popup
	/// zooms in only after Refresh has filled every field.
	/// </summary>
	public void Initialize(GSTalent talent, GSTalentPreset preset, Character character, int level, int maxLevel, int row, int column, bool unlocked, subMenu_Talents parent)
	{
		m_Talent = talent;
		m_Preset = preset;
		m_Character = character;
		m_Parent = parent;
		m_Level = level;
		m_MaxLevel = maxLevel;
		m_Row = row;
		m_Column = column;
		m_Unlocked = unlocked;
		Refresh();
		ZoopAnimation.StartZoop(base.gameObject, true);
	}

	public void Refresh()
	{
		m_TitleText.text = LocUtil.Localize(m_Talent.m_DisplayName).ToUpper();
		m_LevelText.text = Str.Build(LocUtil.Localize("TXT_SCRIPTS_Pets_SortByLevel") + " " + m_Level.ToString() + "/" + m_MaxLevel.ToString());
		GenerateDescription();
		GenerateNextLevelDescription();
		if (!string.IsNullOrEmpty(m_Talent.m_DisplayIcon))
		{
			m_Icon.SetSprite(m_Talent.m_DisplayIcon);
		}
		m_LockIcon.gameObject.SetActive(!m_Unlocked);
		if (m_Unlocked)
		{
			m_UnlockDescription.gameObject.SetActive(false);
			m_NextLevelTitle.gameObject.SetActive(false);
			m_TalentPointContainer.SetActive(true);
			if (m_Preset != null && m_Preset.m_Cost > 0)
			{
				m_TalentPointContainer.SetActive(true);
				m_TalentPointCostText.text = m_Character.TalentPoints.ToString();
			}
		}
		else
		{
			m_TalentPointContainer.SetActive(false);
			m_NextLevelTitle.gameObject.SetActive(true);
			ShowUnlockString();
		}
		// The first item of category 35 is the rune that gets counted. If that category returns
		// null or is empty, ownedRunes stays 0.
		int ownedRunes = 0;
		List<GSItem> runeItems = GSItem.ByCategoryId(35);
		if (runeItems != null && runeItems.Count > 0)
		{
			BlitzHelper.currentUser.items.TryGetValue(runeItems[0].ID, out var ownedCount);
			ownedRunes = ownedCount;
		}
		// The checks run in order: max level, then talent points, then runes. For example, with 3
		// points, a cost of 2, a rune cost of 1 and 0 runes owned, only the rune check fails.
		bool canUpgrade = true;
		if (m_Level == m_MaxLevel)
		{
			canUpgrade = false;
		}
		else if (m_Character.TalentPoints < m_Preset.m_Cost)
		{
			canUpgrade = false;
		}
		else if (m_Preset.m_GoldenRuneCost > ownedRunes)
		{
			canUpgrade = false;
		}
		m_ArrowIcon.SetActive(canUpgrade && m_Unlocked);
		// The icon container stays visible for locked nodes even when they can't be upgraded, so
		// the lock icon can show.
		m_IconContainer.SetActive(canUpgrade || !m_Unlocked);
		m_Background.gameObject.SetActive(true);
		// The glow marks nodes that have at least one level. Level 0 nodes are masked instead.
		m_Glow.gameObject.SetActive(m_Level > 0);
		m_Mask.gameObject.SetActive(m_Level == 0);
		m_Background.color = m_Parent.GetColorForAffinity(m_Character.affinity);
		if (m_Level == 0)
		{
			m_UpgradeText.text = LocUtil.Localize("TXT_UI_Talents_AcquireAllCaps");
		}
		else
		{
			m_UpgradeText.text = LocUtil.Localize("TXT_UI_Talents_UpgradeAllCaps");
		}
		// The button looks active only when all three conditions hold. The handler still repeats
		// its own guards.
		if (canUpgrade && m_Unlocked && m_Level < m_MaxLevel)
		{
			UIDesaturater.SetDesaturated(m_UpgradeButton.gameObject, desaturated: false);
		}
		else
		{
			UIDesaturater.SetDesaturated(m_UpgradeButton.gameObject, desaturated: true);
		}
		if (m_Preset.m_GoldenRuneCost > 0)
		{
			m_UpgradeCostContainer.SetActive(true);
			m_UpgradeCostText.text = Str.Build("x" + m_Preset.m_GoldenRuneCost.ToString());
			// The cost turns red when the player owns fewer runes than the cost. For example, x2
			// with 1 owned shows red.
			if (m_Preset.m_GoldenRuneCost > ownedRunes)
			{
				m_UpgradeCostText.color = ColorConstants.invalidRed;
			}
			else
			{
				m_UpgradeCostText.color = Color.white;
			}
		}
		else
		{
			m_UpgradeCostContainer.SetActive(false);
		}
		VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection).UpdatePower();
		// OnUpgradeClicked reads this cached value instead of recomputing it, so Refresh must run
		// before any click.
		m_CanAffordUpgrade = canUpgrade;
	}

	/// <summary>
	/// Maps the level n to talentLevels[n - 1]. For example, level 2 uses index 1. At level 0, or
	/// when the list is too short, m_Talent stays unchanged.
	/// </summary>
	private void UpdateTalent()
	{
		TalentTree talentTree = GSTalentPreset.GetTalentTree(m_Character.affinity);
		if (talentTree == null)
		{
			return;
		}
		List<GSTalent> talentLevels = talentTree.GetTalentLevels(m_Row, m_Column, m_Character);
		if (m_Level > 0 && talentLevels.Count >= m_Level)
		{
			m_Talent = talentLevels[m_Level - 1];
		}
	}

	/// <summary>
	/// The first positive stat in this fixed order fills the text. Crit, crit damage and defense
	/// are multiplied by 100, so 0.15 shows as 15; the other stats are passed as they are. A talent
	/// with no positive stat is localized with no argument.
	/// </summary>
	private void GenerateDescription()
	{
		if (m_Talent.m_AttackPower > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_AttackPower);
		}
		else if (m_Talent.m_Crit > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_Crit * 100f);
		}
		else if (m_Talent.m_CritDamage > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_CritDamage * 100f);
		}
		else if (m_Talent.m_Defense > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_Defense * 100f);
		}
		else if (m_Talent.m_MaxHP > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_MaxHP);
		}
		else if (m_Talent.m_SkillPower > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_SkillPower);
		}
		else if (m_Talent.m_Speed > 0f)
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription, m_Talent.m_Speed);
		}
		else
		{
			m_Description.text = LocUtil.Localize(m_Talent.m_DisplayDescription);
		}
	}

	private void GenerateNextLevelDescription()
	{
		if (m_Level == m_MaxLevel)
		{
			m_NextLevelDescription.text = LocUtil.Localize("TXT_UI_TalentsMaxLevelReached");
			return;
		}
		TalentTree talentTree = GSTalentPreset.GetTalentTree(m_Character.affinity);
		if (talentTree == null)
		{
			m_NextLevelDescription.text = string.Empty;
			return;
		}
		List<GSTalent> talentLevels = talentTree.GetTalentLevels(m_Row, m_Column, m_Character);
		if (talentLevels.Count < m_Level + 1)
		{
			m_NextLevelDescription.text = string.Empty;
			return;
		}
		// By UpdateTalent's mapping, index m_Level is the entry after the current one, so level 1
		// reads index 1. At level 0 with more than one level, index 1 is used instead of index 0.
		GSTalent gSTalent = talentLevels[m_Level];
		if (m_Level == 0 && m_MaxLevel > 1)
		{
			gSTalent = talentLevels[m_Level + 1];
		}
		if (gSTalent.m_AttackPower > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_AttackPower);
		}
		else if (gSTalent.m_Crit > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_Crit * 100f);
		}
		else if (gSTalent.m_CritDamage > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_CritDamage * 100f);
		}
		else if (gSTalent.m_Defense > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_Defense * 100f);
		}
		else if (gSTalent.m_MaxHP > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_MaxHP);
		}
		else if (gSTalent.m_SkillPower > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_SkillPower);
		}
		else if (gSTalent.m_Speed > 0f)
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription, gSTalent.m_Speed);
		}
		else
		{
			m_NextLevelDescription.text = LocUtil.Localize(gSTalent.m_DisplayDescription);
		}
	}

	/// <summary>
	/// Column 0 nodes show the level-requirement text with 40. Every other node names the node to
	/// its left in the same row, and that node's required unlock level.
	/// </summary>
	private void ShowUnlockString()
	{
		m_UnlockDescription.gameObject.SetActive(true);
		if (m_Column == 0)
		{
			m_UnlockDescription.text = LocUtil.Localize("TXT_UI_TalentsUnlockDescriptionInsufficientLevel", 40);
			return;
		}
		TalentTree talentTree = GSTalentPreset.GetTalentTree(m_Character.affinity);
		if (talentTree == null)
		{
			m_UnlockDescription.text = string.Empty;
			return;
		}
		List<GSTalent> talentLevels = talentTree.GetTalentLevels(m_Row, m_Column - 1, m_Character);
		string prerequisiteName = LocUtil.Localize(talentLevels[0].m_DisplayName);
		int requiredUnlockLevel = talentTree.GetTalentNode(m_Row, m_Column - 1).m_RequiredUnlockLevel;
		m_UnlockDescription.text = LocUtil.Localize("TXT_UI_TalentsUnlockDescriptionMiddle", prerequisiteName, requiredUnlockLevel);
	}

	/// <summary>
	/// The guards run in order: pending request, max level, locked, affordability. When the player
	/// can't afford the upgrade, fewer than 1 talent point is reported as a points shortage;
	/// otherwise runes are blamed.
	/// </summary>
	public void OnUpgradeClicked()
	{
		if (m_UpgradePending)
		{
			return;
		}
		if (m_Level >= m_MaxLevel)
		{
			Tooltip.Get().OpenTooltip("Talent_AtMaxTalentLevel");
			return;
		}
		if (!m_Unlocked)
		{
			Tooltip.Get().OpenTooltip("Talent_Not_Unlocked_Tooltip");
			return;
		}
		if (!m_CanAffordUpgrade)
		{
			if (m_Character.TalentPoints < 1)
			{
				Tooltip.Get().OpenTooltip("Talent_OutOfTalentPoints");
			}
			else
			{
				Tooltip.Get().OpenTooltip("Talent_NeedGoldenRune");
			}
			return;
		}
		// The flag is set before sending, so repeated clicks do nothing until the callback runs.
		m_UpgradePending = true;
		if (m_UpgradeFxSequence != null)
		{
			m_UpgradeFxSequence.Play();
		}
		ServerManager.Instance.SendMSG_UpgradeTalent(m_Character.unitID, m_Talent.m_GroupID, delegate(ServerObjects.ServerObj_Response resp)
		{
			// The flag is cleared on every reply, including failures, so the player can retry. The
			// level only goes up on success while the parent still exists.
			m_UpgradePending = false;
			if (resp != null && resp.success && m_Parent != null)
			{
				m_Level++;
				// UpdateTalent must come before Refresh so the texts and costs describe the newly
				// reached level.
				UpdateTalent();
				Refresh();
				m_Parent.Refresh();
				Singleton<AnalyticsManager>.Instance.OnTalentLevelUp(m_Talent, m_Character, m_Row, m_Column);
			}
		});
	}

	/// <summary>
	/// Closes the popup by zooming it out rather than destroying it here.
	/// </summary>
	public void OnExitClicked()
	{
		ZoopAnimation.StartZoop(base.gameObject, active: false);
	}
}
