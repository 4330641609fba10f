/*
 * Binds a hero-info panel to one Character in the battle tester. Setup copies the character's
 * power override, level, rank and awakened level into four numeric inputs, then attaches listeners
 * that validate each edit, write accepted values back to the character, tell heroSelect through
 * CharacterUpdated, and call Refresh so the read-only stat labels follow. Valid text is shown
 * white and invalid text red. The Set…Maxed methods only change input text; any effect on the
 * character comes from the listeners Setup attached. A null character blanks the labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public partial class submenu_BattleTesterHeroInfo : MonoBehaviour
{
    public void Setup(Character c, listItem_BattleTesterHeroSelect heroSelect)
    {
        character = c;
        this.heroSelect = heroSelect;

        // With a null character the null-conditional leaves these inputs with null text.
        powerOverride.input.text = character?.powerOverride.ToString();
        level.input.text = character?.level.ToString();
        rank.input.text = character?.rank.ToString();
        skillLevel.input.text = character?.awakenedLevel.ToString();
        Refresh();

        // Old listeners are removed before isOn is set and new ones added, so repeated Setup calls
        // don't stack handlers.
        bossToggle.onValueChanged.RemoveAllListeners();
        bossToggle.isOn = character != null && character.isBoss;
        // On maps to BOSS and off maps to NONE.
        bossToggle.onValueChanged.AddListener(x => character.bossType = x ? BattleInitChar.BossType.BOSS : BattleInitChar.BossType.NONE);

        powerOverride.input.onValueChanged.RemoveAllListeners();
        powerOverride.input.onValueChanged.AddListener(text => {
            // Zero is accepted.
            if(int.TryParse(text, out int pow) && pow >= 0)
            {
                powerOverride.input.textComponent.color = Color.white;
                if (character != null)
                {
                    character.powerOverride = pow;
                    heroSelect.CharacterUpdated();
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
        level.input.onValueChanged.AddListener(text => {
            // Only levels 1 to 60 are accepted, and the level is stored as total experience for
            // that level and the character's rarity rather than as a number.
            if (int.TryParse(text, out int lvl) && lvl > 0 && lvl <= 60)
            {
                level.input.textComponent.color = Color.white;
                if (character != null)
                {
                    character.SetExperience(GSLevelExperience.total(lvl, character.rarity));
                    heroSelect.CharacterUpdated();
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
        rank.input.onValueChanged.AddListener(text => {
            // Rank starts at 1, so empty or out-of-range text such as "7" still writes rank 1 to
            // the character. Power and level instead leave the character unchanged on bad input.
            int rnk = 1;
            if (int.TryParse(text, out int reqRank) && reqRank > 0 && reqRank <= 6)
            {
                rank.input.textComponent.color = Color.white;
                rnk = reqRank;
            }
            else
            {
                rank.input.textComponent.color = Color.red;
            }
            if (character != null)
            {
                character.rank = rnk;
                heroSelect.CharacterUpdated();
            }
            Refresh();
        });
        rank.input.onValidateInput = validateAsNumber;

        skillLevel.input.onValueChanged.RemoveAllListeners();
        skillLevel.input.onValueChanged.AddListener(text => {
            int skill = 0;
            // The upper bound is the character's maxAwakeningLevel, or 0 when there is no
            // character. If parsing fails, TryParse leaves skill at 0.
            if (int.TryParse(text, out skill) && skill >= 0 && skill <= (character != null ? character.maxAwakeningLevel : 0))
            {
                skillLevel.input.textComponent.color = Color.white;
            }
            else
            {
                skillLevel.input.textComponent.color = Color.red;
            }
            if (character != null)
            {
                // The key set is rebuilt from scratch each time and replaces the previous one. For
                // each level from 1 to skill that has an entry in s_AwakenKeys, that entry's key
                // is mapped to 1. For example, skill 3 collects the keys for levels 1, 2 and 3.
                Dictionary<int, int> unitKeys = new Dictionary<int, int>();
                for (int i = 1; i <= skill; i++)
                {
                    if (DB.AwakenDB.s_AwakenKeys.ContainsKey(i))
                    {
                        unitKeys[DB.AwakenDB.s_AwakenKeys[i]] = 1;
                    }
                }
                character.unitKeys = unitKeys;
                heroSelect.CharacterUpdated();
            }
            Refresh();
        });
        skillLevel.input.onValidateInput = validateAsNumber;
    }

    public void SetLevelMaxed()
    {
        level.input.text = "60";
    }

    public void SetRankMaxed()
    {
        rank.input.text = "6";
    }

    public void SetSkillLevelMaxed()
    {
        skillLevel.input.text = character.maxAwakeningLevel.ToString();
    }

    /// <summary>
    /// Returns '\0' to reject a typed character unless the current text with that character
    /// appended still parses as an int. "12" plus 'a' is rejected. A leading '-' is also rejected,
    /// because "-" alone does not parse. A digit that would push the value past int range is
    /// refused as well. The check always appends at the end and ignores charIndex.
    /// </summary>
    char validateAsNumber(string input, int charIndex, char addedChar)
    {
        int ret = 0;
        if (!int.TryParse(input + addedChar, out ret))
        {
            addedChar = '\0';
        }
        return addedChar;
    }

    public void Refresh()
    {
        // Without a character the title falls back to the localized generic hero-info heading.
        title.text = character != null ? character.localizedDisplayName + " " + character.localizedName : ScriptLocalization.TXT_SCRIPTS_Heroes_HeroInfo;

        rarity.text = character?.localizedRarityName.ToUpper();
        rarity.value.color = character != null ? character.rarityColor : Color.white;
        race.text = character?.localizedRace;
        affinity.text = character?.localizedAffinity;
        maxSkill.text = character?.maxAwakeningLevel.ToString();

        power.text = character != null ? GameUtil.FormatNumber(Mathf.RoundToInt(character.displayPower)) : null;
        hp.text = character?.maxHP.ToString();
        attack.text = character != null ? Mathf.RoundToInt(character.attackDamageBasic).ToString() : null;
        // Fractions are shown as rounded percentages, so a Defense of 0.254 appears as "25%".
        defense.text = character != null ? Mathf.RoundToInt(character.Defense * 100) + "%" : null;
        critChance.text = character != null ? Mathf.RoundToInt(character.Crit * 100) + "%" : null;
        critDamage.text = character != null ? Mathf.RoundToInt(character.CritDamage * 100) + "%" : null;
        speed.text = character != null ? Mathf.RoundToInt(character.speed).ToString() : null;

        // The skill labels show the raw skill IDs, not localized names.
        if (character != null)
        {
            skill1.text = character.skillID1;
            skill2.text = character.skillID2;
            skill3.text = character.skillID3;
            skill4.text = character.skillID4;
            skill5.text = character.skillID5;
            skill6.text = character.skillID6;
            friendship.text = character.friendshipSkillID;
        }
        else
        {
            skill1.text = null;
            skill2.text = null;
            skill3.text = null;
            skill4.text = null;
            skill5.text = null;
            skill6.text = null;
            friendship.text = null;
        }
    }
}
