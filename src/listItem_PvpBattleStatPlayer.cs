/*
 * Fills one side's panel in the PvP battle stats view from a BattleLog. The isPlayer flag selects
 * whether the local player's side (log.player) or the opponent's side (log.opponent) is shown.
 * Setup stores the flag, then SetupStats writes the chosen side into the shared user field and
 * fills name, avatar, guild, winner header and trophies. SetupUnits then reads that same field to
 * rebuild the unit cards and the power, damage and best-hero totals. For that reason SetupStats
 * must run before SetupUnits.
 */
using System.Linq;
using UnityEngine;
using static DB.PvpDB;
using UnityEngine.UI;
using I2.Loc;
using System;


public partial class listItem_PvpBattleStatPlayer : MonoBehaviour
{
    public void Setup(DB.PvpDB.BattleLog log, bool isPlayer)
    {
        m_isPlayer = isPlayer;
        SetupStats(log);
        SetupUnits();
    }

    private void SetupStats(DB.PvpDB.BattleLog log)
    {
        //Get Data
        user = !m_isPlayer ? log.opponent : log.player;
        // The status is read from the local player's point of view. The local side wins on WON,
        // the opponent side wins on LOST, and any other status makes neither side the winner.
        bool winner = (m_isPlayer && log.status == (int)DB.PvpDB.BattleLog.STATUS.WON ||
                        !m_isPlayer && log.status == (int)DB.PvpDB.BattleLog.STATUS.LOST);

        if (m_isPlayer)
        {
            playerName.text = BlitzHelper.currentUser.GetUsername();
            // On both sides the avatar tap opens the profile for log.oppID.
            playerIcon.SetupForLocalUser(true, () => { ShowPlayerProfile(log.oppID); });
            if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null)
            {
                playerGuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(BlitzHelper.currentUser.guild.guildInfo.flag));
                // An empty guild name falls back to the localized no-guild text.
                playerGuildName.text = BlitzHelper.currentUser.guild.guildInfo.name != Core.Str.EMPTY ? BlitzHelper.currentUser.guild.guildInfo.name : ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
            }
            else
            {
                playerGuildName.text = ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
            }
        }
        else
        {
            playerName.text = !Core.Str.IsEmpty(log.username) ? GameUtil.DecodeNonAsciiString(log.username) : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
            playerIcon.SetupForRemoteUser(log.avatarId, log.userlevel, log.vipPoints, 86, () => { ShowPlayerProfile(log.oppID); });
            // A negative flag leaves the guild icon unchanged.
            if (user.enemyGuildFlag >= 0)
                playerGuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(user.enemyGuildFlag));
            // A null or empty opponent guild name shows the no-guild text.
            playerGuildName.text = (user.enemyGuildName != Core.Str.EMPTY && user.enemyGuildName != null) ? user.enemyGuildName : ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
        }

        //Fill Stats
        playerHeader.color = winner ? winnerColor : loserColor;
        // The header is visible only for the winner, yet its colour and text are still set. The
        // trophy change below copies this colour, so the loser's change is drawn in loserColor.
        playerHeader.gameObject.SetActive(winner);
        playerHeader.text = !winner ? ScriptLocalization.TXT_UI_Battle_Defeated.ToUpper() : ScriptLocalization.TXT_UI_Generic_WINNER.ToUpper();
        playerTrophyChange.color = playerHeader.color;
        // Zero and positive changes get a "+" prefix. For example, 0 shows "+0" and -8 shows "-8".
        playerTrophyChange.text = (user.trophyChange < 0 ? string.Empty : "+") + user.trophyChange.ToString();

        if (m_isPlayer)
        {
            // Only the local side's trophy total is tinted with the win or loss colour.
            playerTrophies.text = user.trophies.ToString();
            playerTrophies.color = playerHeader.color;
        }
        else
        {
            playerTrophies.text = user.trophies.ToString();
        }
    }

    private void SetupUnits()
    {
        //Reset units
        foreach (Transform tr in unitsParent.transform)
            Destroy(tr.gameObject);

        //Fill team
        int power = 0;
        // These locals track the team totals and pick the best hero as the units are iterated.
        int mostPowerful = 0;
        float damage = 0;
        float mostDamage = 0f;
        string bestHeroName = Core.Str.EMPTY;
        // With no units, power and damage stay 0 and the best-hero text is empty.
        if (user.units != null)
        {
            foreach (var logUnit in user.units)
            {
                // Instantiate the unitpvp
                GSCharacter character = GSCharacter.ByClassID(logUnit.classID);
                Character playerChar = Character.FromCharacter(character, GSLevelExperience.total(logUnit.lvl, character.rarity), logUnit.rank, -1, null, null, -1f, BattleInitChar.BossType.NotBoss);
                Pet pet = new Pet();
                // savedPet stays null when the side has no pets list, so the unit keeps its
                // default pet.
                DB.PvpDB.savedPet savedPet = null;
                if (user.pets != null)
                {
                    savedPet = user.pets.FirstOrDefault(x => x.attachedUnit == logUnit.unitNumber);
                }
                if (savedPet != null)
                {
                    GSPet gSPet = GSPet.ByItemID(savedPet.itemID);
                    pet = Pet.FromStatic(gSPet, savedPet.itemID, savedPet.unitID, (PetStatType) savedPet.primaryStat, (PetStatType) savedPet.secondaryStat, (PetStatType) savedPet.tertiaryStat, savedPet.level);
                    playerChar.OverridePet(pet);
                }
                var unitPvp = UnityEngine.Object.Instantiate<GameObject>(m_UnitPvpPrefab);
                listItem_UnitPvp script = unitPvp.GetComponent<listItem_UnitPvp>();
                script.Setup(playerChar, logUnit.power);
                // Stats cards use a fixed height of 100 and show a health bar filled from the
                // unit's logged hpPct.
                script.SetPreferredHeight(100f);
                script.ShowHealthbar(true);
                script.SetHealth(logUnit.hpPct);
                script.GetComponent<RectTransform>().SetParent(unitsParent.transform, false);
                script.transform.localScale = Vector3.one * heroScaleFactor;

                //Set sums
                power += logUnit.power;
                damage += logUnit.damageDealt;

                // The best hero is the unit with the most damage; the strict comparison keeps the
                // earlier unit on a tie.
                if (logUnit.damageDealt > mostDamage)
                {
                    mostDamage = logUnit.damageDealt;
                    bestHeroName = playerChar.localizedDisplayName + " " + playerChar.localizedName;
                }
                if (logUnit.power > mostPowerful)
                {
                    mostPowerful = logUnit.power;
                    // Power only picks the hero while no unit has dealt damage yet. For example, A
                    // (power 500, damage 0) then B (power 800, damage 0) selects B. C (power 300,
                    // damage 50) then replaces B, and after that no later power can change the
                    // name.
                    if (mostDamage == 0.0f)
                    {
                        bestHeroName = playerChar.localizedDisplayName + " " + playerChar.localizedName;
                    }
                }

                // check if unit was buffed by pet, to highlight this for player
                if (playerChar.overridePet != null)
                    script.SetDisplayValues(logUnit.awakenedLevel, logUnit.power, pet);
                else
                    script.SetDisplayValues(logUnit.awakenedLevel, logUnit.power, null);
            }
        }
        playerPower.text = power.ToString();
        // Damage is summed as a float and truncated for display: 12.7 plus 3.6 gives 16.3, shown
        // as "16".
        totalDamageDealt.text = ((int)damage).ToString();
        bestHero.text = bestHeroName;
    }

    private void ShowPlayerProfile(int id)
    {
        VillageManager.Instance.OpenPlayerProfile(id);
    }
}
