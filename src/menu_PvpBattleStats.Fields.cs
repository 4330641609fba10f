// The PvP battle stats menu's two panels: the player's side and the opponent's.
public partial class menu_PvpBattleStats
{
	public listItem_PvpBattleStatPlayer player;
	public listItem_PvpBattleStatPlayer opponent;
}
