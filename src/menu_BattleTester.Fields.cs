using System.Collections.Generic;
using UnityEngine.UI;

// The battle tester's team slots (five a side), the map, battle and full-AI choices, and the
// panel that shows the picked hero.
public partial class menu_BattleTester
{
	public listItem_BattleTesterHeroSelect playerTeam1;
	public listItem_BattleTesterHeroSelect playerTeam2;
	public listItem_BattleTesterHeroSelect playerTeam3;
	public listItem_BattleTesterHeroSelect playerTeam4;
	public listItem_BattleTesterHeroSelect playerTeam5;
	public listItem_BattleTesterHeroSelect enemyTeam1;
	public listItem_BattleTesterHeroSelect enemyTeam2;
	public listItem_BattleTesterHeroSelect enemyTeam3;
	public listItem_BattleTesterHeroSelect enemyTeam4;
	public listItem_BattleTesterHeroSelect enemyTeam5;
	public Dropdown areaDropdown;
	public Dropdown battleDropdown;
	public Toggle fullAIToggle;
	public submenu_BattleTesterHeroInfo heroInfo;

	private List<listItem_BattleTesterHeroSelect> playerTeamSelect;
	private List<listItem_BattleTesterHeroSelect> enemyTeamSelect;
}
