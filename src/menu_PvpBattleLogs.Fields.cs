using UnityEngine;

// The PvP battle log menu's scene references and the logs it shows.
public partial class menu_PvpBattleLogs
{
	public ScrollBox scrollBox;
	public GameObject listItemPrefab;
	public GameObject emptyListState;

	private DB.PvpDB.BattleLog[] battleLogs;
}
