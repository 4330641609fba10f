/*
 * Fills one row of the PvP battle log list from a BattleLog record. It shows the opponent's name
 * and level, the time since the battle ended, the win or loss icon, the signed trophy change, and
 * one small card per opponent unit with any attached pet. It also applies zebra striping and sets
 * the opponent's avatar and guild. Setup stores the log, menu and index in fields. OpenBattleStats
 * and ButtonShowPlayerProfile read that stored log, so Setup has to run before either button is
 * used.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using I2.Loc;

public partial class listItem_PvpBattleLog : MonoBehaviour
{
    public void Setup(DB.PvpDB.BattleLog log, menu_PvpBattleLogs battleLogsMenu, int index)
    {
        this.log = log;
        this.battleLogsMenu = battleLogsMenu;
        this.index = index;
        // A non-empty username is passed through GameUtil.DecodeNonAsciiString before display; an
        // empty one shows the localized unknown-user text instead.
        opponentUsername.text = !Core.Str.IsEmpty(log.username) ? GameUtil.DecodeNonAsciiString(log.username) : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        opponentLevel.text = log.userlevel.ToString();

        // Elapsed seconds are the current DB timestamp minus log.endTime. For example, 10000 minus
        // 6400 gives 3600 seconds, which is formatted in day/hour/min/sec letters and inserted
        // into the localized "last online" text. The text colour then follows the trophy sign,
        // with zero counted as positive.
        LocUtil.LocalizeAndAssignText(timeSinceText, "TXT_SCRIPTS_GuildMemberItem_LastOnline", TimeStringConverter.SecToString((int)DBTimeHelper.GetCurrentDBTimestamp() - log.endTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        if (log.player.trophyChange >= 0)
            timeSinceText.color = positiveTrophyColor;
        else
            timeSinceText.color = negativeTrophyColor;

        // Only WON and LOST set the icons, and both branches hide the two defence icons. Any other
        // status leaves all four icons as they already were.
        if (log.status == (int) DB.PvpDB.BattleLog.STATUS.WON)
        {
            attackWinIcon.gameObject.SetActive(true);
            attackLossIcon.gameObject.SetActive(false);
            defenceWinIcon.gameObject.SetActive(false);
            defenceLoseIcon.gameObject.SetActive(false);
        }
        else if (log.status == (int) DB.PvpDB.BattleLog.STATUS.LOST)
        {
            attackWinIcon.gameObject.SetActive(false);
            attackLossIcon.gameObject.SetActive(true);
            defenceWinIcon.gameObject.SetActive(false);
            defenceLoseIcon.gameObject.SetActive(false);
        }

        // The plus sign is added only for a strictly positive change, because int formatting
        // already supplies the minus sign. So 12 shows "+12", -5 shows "-5" and 0 shows "0".
        string trophyPlus = string.Empty;
        if (log.player.trophyChange > 0)
            trophyPlus = "+";

        trophyChange.text = string.Format("{0}{1}", trophyPlus, log.player.trophyChange);
        if (log.player.trophyChange >= 0)
            trophyChange.color = positiveTrophyColor;
        else
            trophyChange.color = negativeTrophyColor;

        // The row's own height is read once and used as the preferred height of every unit card.
        float opponentRowHeight = GetComponent<RectTransform>().rect.height;
        if (log.opponent.units != null)
        {
            foreach (var logUnit in log.opponent.units)
            {
                GSCharacter character = GSCharacter.ByClassID(logUnit.classID);
                // The unit is rebuilt from static character data: total experience comes from the
                // logged level and the character's rarity, together with the logged rank.
                Character playerChar = Character.FromCharacter(character, GSLevelExperience.total(logUnit.lvl, character.rarity), logUnit.rank, -1, null, null, -1f, BattleInitChar.BossType.NotBoss);
                // This empty Pet is only a default; it is replaced when a saved pet is found for
                // the unit.
                Pet pet = new Pet();
                if (log.opponent.pets != null)
                {
                    // A pet belongs to a unit when its attachedUnit equals the unit's unitNumber;
                    // only the first match is used.
                    DB.PvpDB.savedPet savedPet = log.opponent.pets.FirstOrDefault(x => x.attachedUnit == logUnit.unitNumber);
                    if (savedPet != null)
                    {
                        GSPet gSPet = GSPet.ByItemID(savedPet.itemID);
                        pet = Pet.FromStatic(gSPet, savedPet.itemID, savedPet.unitID, (PetStatType) savedPet.primaryStat, (PetStatType) savedPet.secondaryStat, (PetStatType) savedPet.tertiaryStat, savedPet.level);
                        playerChar.OverridePet(pet);
                    }
                }
                var unitPvp = UnityEngine.Object.Instantiate<GameObject>(m_UnitPvpPrefab);
                listItem_UnitPvp script = unitPvp.GetComponent<listItem_UnitPvp>();
                script.Setup(playerChar, logUnit.power);
                script.SetPreferredHeight(opponentRowHeight);
                script.GetComponent<RectTransform>().SetParent(unitsParent.transform, false);
                // Cards are placed under unitsParent and scaled to 90% of their prefab size.
                script.transform.localScale = Vector3.one * 0.9f;
                // check if unit was buffed by pet, to highlight this for player
                if (playerChar.overridePet != null)
                    script.SetDisplayValues(logUnit.awakenedLevel, logUnit.power, pet);
                else
                    script.SetDisplayValues(logUnit.awakenedLevel, logUnit.power, null);
            }
        }

        //Zebra striping
        if (index % 2 == 0)
            rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        else
            rowBackground.color = Color.white;

        if (m_PlayerAvatar != null)
        {
            // When the log's opponent ID equals the current user's ID, the local player's avatar
            // sprite is used instead of log.avatarId.
            if (log.oppID == BlitzHelper.currentUser.ID)
                UI.Util.SetPlayerAvatarSprite(m_PlayerAvatar);
            else
                UI.Util.SetAvatarSprite(m_PlayerAvatar, log.avatarId, 86);
        }

        if (opponentGuildName != null)
        {
            if (!String.IsNullOrEmpty(log.opponent.enemyGuildName))
                opponentGuildName.text = log.opponent.enemyGuildName;
            else
                opponentGuildName.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
        }

        // The guild flag is only set for a non-negative flag when m_GuildIcon is assigned;
        // otherwise the icon keeps its current sprite.
        if (this.log.opponent.enemyGuildFlag >= 0 && m_GuildIcon != null)
            m_GuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(this.log.opponent.enemyGuildFlag));

        statsButton.onClick.AddListener(OpenBattleStats);
    }

    public void OpenBattleStats()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The stats menu is opened and receives this row's stored log through the callback.
        VillageManager.Instance.OpenMenu<menu_PvpBattleStats>(VillageManager.MenuType.Menu_PvpBattleStats, (menu) => {
            menu.Setup(log);
        });
    }

    public void ButtonShowPlayerProfile()
    { 
        VillageManager.Instance.OpenPlayerProfile(log.oppID);
    }
}
