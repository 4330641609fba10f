/*
 * Binds a battle-tester hero panel to one Character. Setup fills four numeric inputs from the
 * character and attaches listeners that check each edit, write it back to the character and notify
 * the owning hero-select item. Refresh then redraws the read-only labels. Each Setup removes the
 * old listeners before adding new ones, so calling it again for another character replaces the
 * handlers instead of stacking them. A rejected value turns its text red.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class submenu_BattleTesterHeroInfo : MonoBehaviour{
	public void Setup(Character c, listItem_BattleTesterHeroSelect heroSelect)
	{
		character = c;
		this.heroSelect = heroSelect;
		powerOverride.input.text = ((!(character != null)) ? null : character.powerOverride.ToString());
		level.input.text = ((!(character != null)) ? null : character.level.ToString());
		rank.input.text = ((!(character != null)) ? null : character.rank.ToString());
		skillLevel.input.text = ((!(character != null)) ? null : character.awakenedLevel.ToString());
		Refresh();
		bossToggle.onValueChanged.RemoveAllListeners();
		// Listeners were just removed, so setting isOn here does not write a boss type back to the
		// character.
		bossToggle.isOn = character != null && character.isBoss;
		bossToggle.onValueChanged.AddListener(delegate(bool x)
		{
			// On selects GUILD and off selects RAID.
			character.bossType = ((!x) ? BattleInitChar.BossType.RAID : BattleInitChar.BossType.GUILD);
		});
		powerOverride.input.onValueChanged.RemoveAllListeners();
		powerOverride.input.onValueChanged.AddListener(delegate(string text)
		{
			int power = 0;
			bool parsed = int.TryParse(text, out power);
			// Zero is accepted. Negative or unparsable text is not stored.
			if (parsed && power >= 0)
			{
				powerOverride.input.textComponent.color = Color.white;
				if (character != null)
				{
					character.powerOverride = power;
					this.heroSelect.CharacterUpdated();
				}
			}
			else
			{
				powerOverride.input.textComponent.color = Color.red;
			}
			Refresh();
		});
		powerOverride.input.onValidateInput = validateAsNumber;
		level.input.onValueChanged.RemoveAllListeners();
		level.input.onValueChanged.AddListener(delegate(string text)
		{
			int newLevel = 0;
			bool parsed = int.TryParse(text, out newLevel);
			// Levels 1 to 60 are stored as total experience for the character's rarity. For
			// example, "60" sets experience to GSLevelExperience.total(60, rarity).
			if (parsed && newLevel > 0 && newLevel <= 60)
			{
				level.input.textComponent.color = Color.white;
				if (character != null)
				{
					character.SetExperience(GSLevelExperience.total(newLevel, character.rarity));
					this.heroSelect.CharacterUpdated();
				}
			}
			else
			{
				level.input.textComponent.color = Color.red;
			}
			Refresh();
		});
		level.input.onValidateInput = validateAsNumber;
		rank.input.onValueChanged.RemoveAllListeners();
		rank.input.onValueChanged.AddListener(delegate(string text)
		{
			int requestedRank = 0;
			bool parsed = int.TryParse(text, out requestedRank);
			// Rank falls back to 1, so out-of-range text such as "9" still writes rank 1 while the
			// field shows red.
			int newRank = 1;
			if (parsed && requestedRank > 0 && requestedRank <= 6)
			{
				rank.input.textComponent.color = Color.white;
				newRank = requestedRank;
			}
			else
			{
				rank.input.textComponent.color = Color.red;
			}
			if (character != null)
			{
				character.rank = newRank;
				this.heroSelect.CharacterUpdated();
			}
			Refresh();
		});
		rank.input.onValidateInput = validateAsNumber;
		skillLevel.input.onValueChanged.RemoveAllListeners();
		skillLevel.input.onValueChanged.AddListener(delegate(string text)
		{
			int skill = 0;
			bool parsed = int.TryParse(text, out skill);
			// The upper bound is the character's maxAwakeningLevel, or 0 when no character is set.
			if (parsed && skill >= 0 && skill <= ((!(character != null)) ? 0 : character.maxAwakeningLevel))
			{
				skillLevel.input.textComponent.color = Color.white;
			}
			else
			{
				skillLevel.input.textComponent.color = Color.red;
			}
			if (character != null)
			{
				// The dictionary is rebuilt from scratch even when the value was flagged red. For
				// "3", awaken keys 1 to 3 that exist in s_AwakenKeys each map to 1. Unparsed text
				// leaves skill at 0, which gives an empty dictionary.
				Dictionary<int, int> unitKeys = new Dictionary<int, int>();
				for (int i = 1; i <= skill; i++)
				{
					if (AwakenDB.s_AwakenKeys.ContainsKey(i))
					{
						unitKeys[AwakenDB.s_AwakenKeys[i]] = 1;
					}
				}
				character.unitKeys = unitKeys;
				this.heroSelect.CharacterUpdated();
			}
			Refresh();
		});
		skillLevel.input.onValidateInput = validateAsNumber;
	}

	public void SetLevelMaxed()
	{
		// Assigning text runs the level listener, which applies the value to the character.
		level.input.text = "60";
	}

	public void SetRankMaxed()
	{
		rank.input.text = "6";
	}

	public void SetSkillLevelMaxed()
	{
		// Needs a character; unlike the listeners, this line does not check for null.
		skillLevel.input.text = character.maxAwakeningLevel.ToString();
	}

	/// <summary>
	/// The typed character is rejected by returning '\0' when the text plus that character would
	/// not parse as an int. "12" plus 'a' is refused, and a lone '-' is refused on an empty field.
	/// </summary>
	private char validateAsNumber(string input, int charIndex, char addedChar)
	{
		int result = 0;
		if (!int.TryParse(input + addedChar, out result))
		{
			addedChar = '\0';
		}
		return addedChar;
	}

	public void Refresh()
	{
		// With no character, a localized default title is shown and every stat label is blank.
		title.text = ((!(character != null)) ? ScriptLocalization.TXT_SCRIPTS_Heroes_HeroInfo : (character.localizedDisplayName + " " + character.localizedName));
		rarity.text = ((!(character != null)) ? null : character.localizedRarityName.ToUpper());
		rarity.value.color = ((!(character != null)) ? Color.white : character.rarityColor);
		race.text = ((!(character != null)) ? null : character.localizedRace);
		affinity.text = ((!(character != null)) ? null : character.localizedAffinity);
		maxSkill.text = ((!(character != null)) ? null : character.maxAwakeningLevel.ToString());
		power.text = ((!(character != null)) ? null : GameUtil.FormatNumber(Mathf.RoundToInt(character.displayPower)));
		hp.text = ((!(character != null)) ? null : character.maxHP.ToString());
		attack.text = ((!(character != null)) ? null : Mathf.RoundToInt(character.attackDamageBasic).ToString());
		// Fractions are shown as rounded percentages, for example 0.123 becomes "12%".
		defense.text = ((!(character != null)) ? null : Mathf.RoundToInt(character.Defense * 100f) + "%");
		critChance.text = ((!(character != null)) ? null : Mathf.RoundToInt(character.Crit * 100f) + "%");
		critDamage.text = ((!(character != null)) ? null : Mathf.RoundToInt(character.CritDamage * 100f) + "%");
		speed.text = ((!(character != null)) ? null : Mathf.RoundToInt(character.speed).ToString());
		skill1.text = ((!(character != null)) ? null : character.skillID1);
		skill2.text = ((!(character != null)) ? null : character.skillID2);
		skill3.text = ((!(character != null)) ? null : character.skillID3);
		skill4.text = ((!(character != null)) ? null : character.skillID4);
		skill5.text = ((!(character != null)) ? null : character.skillID5);
		skill6.text = ((!(character != null)) ? null : character.skillID6);
		friendship.text = ((!(character != null)) ? null : character.friendshipSkillID);
	}
}
