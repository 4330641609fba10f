/*
 * Fills the player and opponent panels from the same log, differing only by the flag, and hides
 * the top bar.
 */
using UnityEngine;

public partial class menu_PvpBattleStats : GameMenu,IGameMenu{

    public void Setup(DB.PvpDB.BattleLog log)
    {
        player.Setup(log, true);
        opponent.Setup(log, false);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(false, false, false, false);
    }
}
