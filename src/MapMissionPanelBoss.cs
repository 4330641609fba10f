/*
 * Extends the mission panel for boss battles. After the base SetUp, it looks up the battle's first
 * enemy flagged as boss, shows that character's boss image, and rewrites the mission title with a
 * boss prefix and the character's names. Locked battles get a greyscaled, darkened portrait and an
 * undiscovered overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using I2.Loc;

public partial class MapMissionPanelBoss : MapMissionPanel
{
    public override void SetUp(MapMissionPicker missionPicker, menu_Map.MapLocation.Mission mission, int index, Action<int> missionSelectAction)
    {
        base.SetUp(missionPicker, mission, index, missionSelectAction);
        GSCharacter character = getBoss(mission);
        bossImage.gameObject.SetActive(character != null && character.bossBattleImage != null);
        if (character != null)
        {
            if (character.bossBattleImage != null)
            {
                bossImage.SetSprite(character.bossBattleImage, false);
            }
            // The literal text "null" in localizedName is replaced by an empty string.
            m_MissionName.text = ScriptLocalization.TXT_SCRIPTS_MapMissionPanel_Boss + " " + character.localizedDisplayName + " " + (character.localizedName != "null" ? character.localizedName : Core.Str.EMPTY);
        }

        bool isUnlocked = BattleDB.BattleIsUnlocked(mission.m_BattleID);
        bossImage.GetComponent<UIDesaturater>().SetGreyscaled(!isUnlocked);
        // If myImg is unassigned, the Image component on the same object is used.
        if (bossImage.myImg == null)
        {
            bossImage.myImg = bossImage.GetComponent<Image>();
        }
        if (bossImage.myImg == null)
        {
            Debug.LogError("MapMissionPanelBoss.SetUp: No image assigned on bossImage.", gameObject);
        }
        else
        {
            bossImage.myImg.color = (!isUnlocked ? ColorConstants.bossDarkened : Color.white);
        }

        bossUndiscovered.gameObject.SetActive(!isUnlocked);
    }

    /// <summary>
    /// Returns null when the battle has no enemy list, no boss enemy, or no character for that
    /// enemy id.
    /// </summary>
    GSCharacter getBoss(menu_Map.MapLocation.Mission mission)
    {
        int currentBattleID = mission.m_BattleID;
        List<GSBattleEnemy> bossEnemies = GSBattleEnemy.ByBattleID(currentBattleID);
        if(bossEnemies == null)
        {
            return null;
        }
        GSBattleEnemy boss = bossEnemies.FirstOrDefault(x => x.isBoss == 1);
        if (boss == null)
        {
            return null;
        }
        return GSCharacter.ByID(boss.enemyID);
    }
}
