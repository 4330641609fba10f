/*
 * Shows a hero spotlight. OnInitialize resolves the hero from its id and builds a Character to
 * fill the name, affinity, rarity and skill icons. It shows the shop button only when the schedule
 * id resolves. The info button opens the hero info menu for m_Hero instead of the base tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class NewsMenuHero : NewsMenuContent
{
	protected override void OnInitialize(ServerObjects.News content)
	{
		if (content != null)
		{
			m_Hero = GSStaticData<GSCharacter>.ByID(content.heroID);
			// With no matching hero, none of these fields or buttons are touched.
			if (m_Hero != null)
			{
				Character hero = Character.FromCharacter(m_Hero, 0, 0, -1, null, null, -1f, BattleInitChar.BossType.NotBoss, 0);
				m_HeroNameTop.text = hero.localizedDisplayName.ToUpper();
				m_HeroNameBottom.text = hero.localizedName.ToUpper();
				m_HeroAffinity.SetSprite(m_Hero.affinityImage, false);
				m_HeroAffinity.GetComponent<TooltipButton>().SetTooltip(m_Hero.affinity);
				m_RarityBanner.color = hero.rarityColor;
				m_RarityText.text = hero.localizedRarityName.ToUpper();
				int iconIndex = 0;
				foreach (List<GSSkill> skillTiers in hero.visibleRawSkills.Values)
				{
					// Each skill list is sorted by awaken level, then the highest tier not above
					// the hero's awakened level is picked, falling back to the lowest. For tiers
					// at 0, 2 and 4 and awakened level 3, tier 2 is used.
					skillTiers.Sort((GSSkill x, GSSkill y) => x.awakenLevel.CompareTo(y.awakenLevel));
					GSSkill rawSkill = skillTiers.FindLast((GSSkill x) => (int)x.awakenLevel <= hero.awakenedLevel);
					if (rawSkill == null)
					{
						rawSkill = skillTiers[0];
					}
					Skill skill = Skill.FromStaticSkill(rawSkill, hero, -1);
					m_SkillIcons[iconIndex].Setup(hero, skill);
					iconIndex++;
					// Stops once every icon slot is filled, so any extra skills are not shown.
					if (iconIndex >= m_SkillIcons.Count)
					{
						break;
					}
				}
				m_InfoButton.gameObject.SetActive(true);
				m_ScheduleID = content.EventScheduleID;
				GSSchedule schedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
				if (string.IsNullOrEmpty(m_ScheduleID) || schedule == null)
				{
					m_ButtonObject.SetActive(false);
				}
				else
				{
					m_ButtonObject.SetActive(true);
				}
				base.gameObject.SetActive(true);
			}
		}
	}

	public void OnShopButtonClicked()
	{
		if (!string.IsNullOrEmpty(m_ScheduleID))
		{
			GSSchedule schedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
			if (schedule != null)
			{
				GSSchedule.GetSchedulable(schedule).BadgeClicked();
			}
		}
	}

	protected override void OnInfoButtonClicked()
	{
		VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.SetupFromStatic(m_Hero, true);
		});
	}
}
