using UnityEngine.UI;

// The battle tester's hero panel: the editable power override, level, rank and awakening rows, the
// boss toggle, and the rows that show the hero's data, stats and skill ids.
public partial class submenu_BattleTesterHeroInfo
{
	public Text title;
	public Toggle bossToggle;

	public listItem_BattleTesterHeroStat powerOverride;
	public listItem_BattleTesterHeroStat level;
	public listItem_BattleTesterHeroStat rank;
	public listItem_BattleTesterHeroStat skillLevel;

	public listItem_BattleTesterHeroStat rarity;
	public listItem_BattleTesterHeroStat race;
	public listItem_BattleTesterHeroStat affinity;
	public listItem_BattleTesterHeroStat maxSkill;
	public listItem_BattleTesterHeroStat power;
	public listItem_BattleTesterHeroStat hp;
	public listItem_BattleTesterHeroStat attack;
	public listItem_BattleTesterHeroStat defense;
	public listItem_BattleTesterHeroStat critChance;
	public listItem_BattleTesterHeroStat critDamage;
	public listItem_BattleTesterHeroStat speed;

	public listItem_BattleTesterHeroStat skill1;
	public listItem_BattleTesterHeroStat skill2;
	public listItem_BattleTesterHeroStat skill3;
	public listItem_BattleTesterHeroStat skill4;
	public listItem_BattleTesterHeroStat skill5;
	public listItem_BattleTesterHeroStat skill6;
	public listItem_BattleTesterHeroStat friendship;

	private Character character;
	private listItem_BattleTesterHeroSelect heroSelect;
}
