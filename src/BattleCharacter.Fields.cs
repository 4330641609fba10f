using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// A character on the battlefield: its data, its side and place in the team, the skills it can
// use this battle and the handlers that show it. Characters sort in turn order (CompareTo).
public partial class BattleCharacter : System.IComparable<BattleCharacter>
{
	// Which side of the battle a character fights on.
	public enum EntitySide
	{
		PLAYER,
		ENEMY
	}

	// Below this fraction of max HP a unit counts as wounded.
	public static readonly float WOUNDED_AMOUNT;

	public Character character;
	public bool isHeroTeam;
	public ObscuredInt teamIndex;

	public BattleChar battleChar;
	public DeathEffects2 deathHandler;
	public VisualEffectsHandler visualEffectsHandler;
	public DMCharacterUIHandler currentUIHandler;
	public CPUController cpuController;

	public List<Skill> activeSkills = new List<Skill>();
	public Skill selectedSkill;
	public ActionUseData lastUsedSkill;
	public Skill titanPassiveBonusSkill;
	public Skill raidEventBoostSkill;

	public bool isValidTarget;
	public bool isFirstTurn;
	public bool revived;
	public bool tutorialCantCrit;

	private bool m_ValueUpdateRequired;
	private bool m_ValueUpdateFrame;
}
