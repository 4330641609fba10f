/*
 * Fills in the account conflict dialog, which compares the conflicting account's name and level
 * with those of the signed-in user, and then shows it.
 */
using UnityEngine;

public partial class menu_AccountConflict : GameMenu, IGameMenu {
    public menu_AccountConflict() {

    }

    public void Setup(ServerObjects.AccountConflictObj conflictObj) {
        // With no current user, the local level falls back to 0 and the local name to a single
        // space.
        int locLvl = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0;
        string locName = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetUsername() : " ";
        Debug.LogWarning ("[SOCIAL CONF MENU]: locLvl " + locLvl);
        Debug.LogWarning ("[SOCIAL CONF MENU]: locName " + locName);
        Debug.LogWarning ("[SOCIAL CONF MENU]: confName " + conflictObj.username);
        Debug.LogWarning ("[SOCIAL CONF MENU]: confLvl " + conflictObj.level);
        string convertedUsername = GameUtil.DecodeNonAsciiString (conflictObj.username);
        convertedUsername = GameUtil.DecodeNonAsciiString(convertedUsername);
        // The format arguments are, in order: the decoded conflicting name, its level, the local
        // name and the local level.
        LocUtil.LocalizeAndAssignText(m_TxtDesc, "TXT_SCRIPTS_AccountConflict_Description",
                convertedUsername, conflictObj.level, locName, locLvl);
        gameObject.SetActive(true);
    }

    public void ChangeTopConfig() {
        if (VillageManager.Instance != null) {
        }
    }
}
