/*
 * Declares the callback for a finished battle, taking the result, the battle type, the heroes
 * used, the enemies defeated and the zone id.
 */
using DB;
using System.Collections.Generic;

public partial class BattleUIManager
{
	public delegate void battleComplete(bool playerWin, QuestDB.BattleType battleType, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int battleZoneID);
}
