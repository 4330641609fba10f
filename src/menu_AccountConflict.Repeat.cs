/*
 * Fills the account conflict dialog, comparing the signed-in user's name and level with the
 * conflicting account's, logs the four values and shows the menu. With no current user, the level
 * falls back to 0 and the name to a single space.
 */
using UnityEngine;
using ServerObjects;

public partial class menu_AccountConflict : GameMenu, IGameMenu
{
    public void Setup(AccountConflictObj conflictObj)
    {
        int locLvl = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0;
        string locName = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetUsername() : " ";

        Debug.LogWarning("[SOCIAL CONF MENU]: locLvl " + locLvl);
        Debug.LogWarning("[SOCIAL CONF MENU]: locName " + locName);
        Debug.LogWarning("[SOCIAL CONF MENU]: confName " + conflictObj.username);
        Debug.LogWarning("[SOCIAL CONF MENU]: confLvl " + conflictObj.level);

        // The conflicting name goes through DecodeNonAsciiString twice before display.
        string confName = GameUtil.DecodeNonAsciiString(conflictObj.username);
        confName = GameUtil.DecodeNonAsciiString(confName);


        // The anonymous object's property names supply the named placeholders of the localized
        // text.
        m_TxtDesc.LocalizeAndAssignText("TXT_SCRIPTS_AccountConflict_Description", new { confName = confName, confLvl = conflictObj.level, locName = locName, locLvl = locLvl});

        gameObject.SetActive(true);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
