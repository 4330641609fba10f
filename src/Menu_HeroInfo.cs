/*
 * Displays a hero's profile (portrait or token, name, rarity, level, stats, skills and pet) and
 * lets the owner cycle through equipped pets. Setup stores the character, decides whether the
 * current user owns it, resets the active pet index, then fills basic info, stats, skills and the
 * pet widget in that order. The button handlers wired in Awake read that stored state to open
 * tooltips or switch pets. Switching a pet calls PetManager, plays an equip effect, refreshes the
 * pet widget and stats, and sends the change to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;


public partial class Menu_HeroInfo : GameMenu, IGameMenu
{
	void Awake()
	{
		// Attach event callbacks
		foreach (Button rarityButton in m_HeroRarityButtons)
		{
			// Null slots in the rarity button array are skipped.
			if (rarityButton != null)
			{
				rarityButton.onClick.AddListener(OnRarityButtonClicked);
			}
		}
		// These two buttons are not null-checked, so both must be assigned.
		m_HeroLevelButton.onClick.AddListener(OnHeroLevelButtonClicked);
		m_PetButton.onClick.AddListener(OnPetButtonClicked);
	}

	public void SetupFromStatic(GSCharacter staticCharacter, bool isToken = false)
	{
		// Shows the user's own unit of the same classID when there is one, otherwise a default
		// built from static data.
		Setup(GetOwnedOrDefault(staticCharacter), isToken);
	}

	public void Setup(Character character, bool isToken = false)
	{
		// A null character leaves the previous display in place.
		if (character == null)
		{
			return;
		}

		m_Character = character;
		// Ownership decides whether the pet button swaps pets or only opens tooltips.
		m_IsLocalUserCharacter = BlitzHelper.currentUser.units.ContainsKey(character.unitID);
		// -1 means no active equipped pet is known; SetupPetWidget fills it in for the local user.
		m_ActivePetIndex = -1;

		SetBasicInfoValues(isToken);
		SetStatValues(isToken);
		SetupSkillWidgets();
		SetupPetWidget();
	}

	void SetBasicInfoValues(bool isToken)
	{
		m_HeroPortrait.gameObject.SetActive(!isToken);
		m_TokenPortrait.gameObject.SetActive(isToken);
		if (isToken)
		{
			m_TokenPortrait.InitializeStaticCharacter(m_Character);
			// The frame array follows the order of GSCharacter.affinities.
			m_TokenFrame.sprite = m_TokenAffinityFrames[GSCharacter.affinities.IndexOf(m_Character.affinity)];
			m_BigGem.gameObject.SetActive(true);
			// Rarity is treated as 1-based here: rarity 1 picks m_RarityGems[0].
			m_BigGem.sprite = m_RarityGems[m_Character.rarity - 1];
		}
		else
		{
			m_HeroPortrait.InitializeStaticCharacter(m_Character);
			m_HeroPowerText.text = GetPowerText();
		}

		// text & images -------------------------
		m_HeroNameText.text = m_Character.localizedDisplayName.ToUpper() + " " + m_Character.localizedName.ToUpper();
		m_HeroDescriptionText.text = m_Character.localizedStory;
		m_HeroPropertyImage.SetSprite(m_Character.affinityImage);
		m_HeroPropertyTooltip.SetTooltip(m_Character.affinity);
		m_HeroRarityText.text = GetRarityText();
		m_HeroRarityText.color = m_Character.rarityColor;
		// A maxLevel of 0 counts as uncapped. For example, level 30 with maxLevel 30 shows MaxLV
		// and the icon, while level 29 shows "LV 29".
		if (m_Character.level < m_Character.maxLevel || m_Character.maxLevel == 0)
		{
			m_HeroLevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_Character.level;
			m_MaxLevelIcon.SetActive(false);
		}
		else
		{
			m_HeroLevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_MaxLV;
			m_MaxLevelIcon.SetActive(true);
		}
	}

	void SetStatValues(bool isToken)
	{
		if (!isToken)
		{
			// This runs again after a pet switch, so power text refreshes with the stats. Tokens
			// skip it.
			LocUtil.AssignText(m_HeroPowerText, GetPowerText());
		}
		// Each stat widget gets the character, the active pet (possibly null) and the base value.
		m_HpStat.Setup(m_Character, m_Character.activePet, m_Character.maxHP);
		m_DefenseStat.Setup(m_Character, m_Character.activePet, m_Character.Defense);
		m_CritChanceStat.Setup(m_Character, m_Character.activePet, m_Character.Crit);
		m_CritDamageStat.Setup(m_Character, m_Character.activePet, m_Character.CritDamage);
		m_AttackStat.Setup(m_Character, m_Character.activePet, m_Character.attackDamageBasic);
		m_SpeedStat.Setup(m_Character, m_Character.activePet, m_Character.Speed);
		m_SkillStat.Setup(m_Character, m_Character.activePet, m_Character.skillPower);
	}

	void SetupSkillWidgets()
	{
		// fill current skills
		int i = 0;
		// Each skill category fills one widget, in dictionary enumeration order. Categories beyond
		// the widget count are dropped.
		foreach (List<GSSkill> rawSkillCat in m_Character.visibleRawSkills.Values)
		{
			if (i >= m_SkillWidgets.Length)
			{
				break;
			}

			// Sorts the character's list in place. FindLast on the ascending list picks the
			// highest awakenLevel not above awakenedLevel: levels 0, 2 and 4 with awakenedLevel 3
			// give 2. If every level is higher, it falls back to the lowest.
			rawSkillCat.Sort((x, y) => x.awakenLevel.CompareTo(y.awakenLevel));
			GSSkill rawSkill = rawSkillCat.FindLast(x => x.awakenLevel <= m_Character.awakenedLevel);
			if (rawSkill == null)
			{
				rawSkill = rawSkillCat[0];
			}
			Skill fakeSkill = Skill.FromStaticSkill(rawSkill, m_Character);
			m_SkillWidgets[i].Setup(m_Character, fakeSkill);
			i++;
		}

		// Clears leftover widgets so a previous hero's skills do not stay visible.
		for (int j = i; j < m_SkillWidgets.Length; j++)
		{
			m_SkillWidgets[j].Setup(null, null);
		}
	}

	void SetupPetWidget()
	{
		m_EquippedPets = m_Character.GetAllEquippedPets();
		m_SwapPetImage.gameObject.SetActive(m_IsLocalUserCharacter);
		// The animator stays off until PlayPetEquipFX enables it.
		m_PetEquipAnimator.enabled = false;
		if (m_Character.activePet != null)
		{
			SetupPetWidgetWithPet();
		}
		else
		{
			SetupPetWidgetWithoutPet();
		}

		if (m_IsLocalUserCharacter)
		{
			// Takes the first equipped pet flagged active. The index stays -1 if none is.
			for (int i = 0; i < m_EquippedPets.Length; i++)
			{
				if (m_EquippedPets[i].active)
				{
					m_ActivePetIndex = i;
					break;
				}
			}
		}
	}

	void SetupPetWidgetWithPet()
	{
		m_NoPetImage.SetActive(false);
		m_PetImage.gameObject.SetActive(true);
		m_PetImage.SetSprite(m_Character.activePet.image);
		m_PetLevelGradient.SetActive(true);
		m_PetLevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_Character.activePet.level;
		m_PetRarityImage.gameObject.SetActive(true);
		m_PetRarityImage.SetSprite(m_Character.activePet.rarityIcon);
	}

	void SetupPetWidgetWithoutPet()
	{
		m_NoPetImage.SetActive(true);
		m_PetImage.gameObject.SetActive(false);
		m_PetLevelGradient.SetActive(false);
		m_PetRarityImage.gameObject.SetActive(false);
	}

	void OnRarityButtonClicked()
	{
		// Indexes the suffix table by raw rarity, with no -1 as in the gem lookup.
		string tooltipID = "Rarity" + GSCharacter.localizeRarityIDSuffix[m_Character.rarity];
		Tooltip.Get().OpenTooltip(tooltipID);
	}

	void OnHeroLevelButtonClicked()
	{
		if (m_Character.level < m_Character.maxLevel || m_Character.maxLevel == 0)
		{
			Tooltip.Get().OpenTooltip("HeroLevel");
		}
		else
		{
			Tooltip.Get().OpenTooltip("MaxHeroLevel");
		}
	}

	void OnPetButtonClicked()
	{
		if (m_IsLocalUserCharacter)
		{
			// Cycles when several pets are equipped, or when a single pet is not yet active (index
			// -1 moves to 0).
			if (m_EquippedPets.Length > 1 ||
				(m_EquippedPets.Length == 1 && m_ActivePetIndex == -1))
			{
				ActivateNextPet();
			}
			else if (m_EquippedPets.Length == 1)
			{
				Tooltip.Get().OpenTooltip("OnePetEquipped");
			}
			else
			{
				Tooltip.Get().OpenTooltip("NoPetEquipped");
			}
		}
		else
		{
			// Other players' heroes only show the active pet's details.
			if (m_Character.activePet != null)
			{
				PetTooltip.Get().OpenTooltip(m_Character.activePet);
			}
			else
			{
				Tooltip.Get().OpenTooltip("NoPetEquipped");
			}
		}
	}

	void ActivateNextPet()
	{
		if (m_ActivePetIndex >= 0)
		{
			PetManager.DeactivatePet(m_EquippedPets[m_ActivePetIndex], "DeactivatePetHeroProfile");
		}
		// Wraps around: with 3 pets, index 2 becomes 0, and -1 becomes 0.
		m_ActivePetIndex = (m_ActivePetIndex + 1) % m_EquippedPets.Length;
		PetManager.ActivatePet(m_EquippedPets[m_ActivePetIndex], "ActivatePetHeroProfile");

		// Stops the earlier coroutine so its final step cannot disable the animator while the new
		// animation plays.
		if (m_PetFxCoroutine != null)
		{
			StopCoroutine(m_PetFxCoroutine);
		}
		m_PetFxCoroutine = StartCoroutine(PlayPetEquipFX());

		// The UI updates before the server replies. A failed response is only logged and the local
		// change stays.
		SetupPetWidgetWithPet();
		SetStatValues(false);

		// send pet change to server
		int petID = m_EquippedPets[m_ActivePetIndex].petID;
		int heroID = m_Character.unitID;
		ServerManager.Instance.SendMSG_villageActivatePet(petID, heroID, (ServerObj_Response response) => {
			if (response.success == false)
			{
				Debug.LogErrorFormat("response: {0}, json: {1}", response.success, response.rawJson);
			}
		});
	}

	IEnumerator PlayPetEquipFX()
	{
		if (m_PetEquipFxPrefab != null && m_PetEquipAnimator != null)
		{
			GameObject fx = Instantiate(m_PetEquipFxPrefab);
			fx.transform.SetParent(m_PetEquipFxParent, false);

			// The effect object is destroyed after its computed lifetime.
			float fxDestroyDelay = GameUtil.CalculateEffectLifetime(fx);
			Destroy(fx, fxDestroyDelay);

			// The duration comes from the clip named "SlamDownNoEvent" while the state "SlamDown"
			// is played. If no clip matches, the duration is 0 and the wait below is 0.
			float animDuration = GetAnimationStateDuration("SlamDownNoEvent");
			m_PetEquipAnimator.enabled = true;
			m_PetEquipAnimator.Play("SlamDown");
			yield return new WaitForSeconds(animDuration * 2);  // HACK to make sure the animation plays out fully.
			m_PetEquipAnimator.enabled = false;
		}
	}

	float GetAnimationStateDuration(string stateName)
	{
		if (m_PetEquipAnimator != null)
		{
			// Returns the length of the first clip whose name matches.
			foreach (var animClip in m_PetEquipAnimator.runtimeAnimatorController.animationClips)
			{
				if (animClip.name == stateName)
				{
					return animClip.length;
				}
			}
		}

		return 0;
	}

	string GetPowerText()
	{
		// A positive override replaces displayPower. Either value is rounded to an int before
		// formatting.
		if (m_Character.powerOverride > 0)
		{
			return GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.powerOverride));
		}
		else
		{
			return GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
		}
	}

	string GetRarityText()
	{
		// Any experience above 0 selects the display rarity, otherwise the plain rarity name.
		if (m_Character.GetExperience() > 0 )
		{
			return m_Character.localizedDisplayRarity.ToUpper();
		}
		else
		{
			return m_Character.localizedRarityName.ToUpper();
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}

	public Character GetOwnedOrDefault(GSCharacter staticCharacter)
	{
		// Ownership is matched by classID, not unitID.
		Character character = BlitzHelper.currentUser.GetUnitByClassID(staticCharacter.classID);
		if (character != null)
		{
			return character;
		}
		else
		{
			// The built character is not in the user's units, so Setup treats it as not owned by
			// the local user.
			character = Character.FromCharacter(staticCharacter, 0, 0, -1, null, null, -1, BattleInitChar.BossType.NotBoss);
			return character;
		}
	}
}
