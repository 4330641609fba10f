/*
 * Holds the rank-up popup's state: the hero, effect offset, animation flags and ticks, and three
 * int sets for each stat. Inspector-set texts show current and next values, with the hero's class,
 * name, stars, rarity gem and banner, and a star animation and spine animation.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// The rank-up popup: the hero's stats before and after the rank-up, the gains counted up one tick
// at a time, and the hero's name, rarity and stars.
public partial class subMenu_RankUpgrade
{
	/// <summary>
	/// string.Format puts the argument after the fixed 0, for example 3 gives Gem_Big_03.
	/// </summary>
	private const string c_RarityGemName = "Gem_Big_0{0}";
	/// <summary>
	/// A const, so it is fixed at compile time; it shares a name root with m_AnimTick.
	/// </summary>
	private const float c_AnimTickMax = 0.05f;

	private Character m_Character;
	private Vector2 m_EffectOffset;
	private bool m_AnimStarted;
	private float m_AnimTick;
	private float m_FxTick;

	/// <summary>
	/// Each stat appears as Curr, New and Gain ints, for max level, HP, attack or damage, skill,
	/// defense, speed and power.
	/// </summary>
	private int m_StatCurrMaxLevel;
	private int m_StatCurrHP;
	private int m_StatCurrAtt;
	private int m_StatCurrSkl;
	private int m_StatCurrDef;
	private int m_StatCurrSpeed;
	private int m_StatCurrPower;
	private int m_StatNewMaxLevel;
	private int m_StatNewHP;
	private int m_StatNewAtt;
	private int m_StatNewSkl;
	private int m_StatNewDef;
	private int m_StatNewSpeed;
	private int m_StatNewPower;
	private int m_MaxLevelGain;
	private int m_HpGain;
	private int m_DamageGain;
	private int m_DefenseGain;
	private int m_SkillGain;
	private int m_SpeedGain;
	private int m_PowerGain;

	public Text txtStats_curMaxLevel;
	public Text txtStats_curHP;
	public Text txtStats_curAtt;
	public Text txtStats_curSkl;
	public Text txtStats_curDef;
	public Text txtStats_curSpeed;
	public Text txtStats_curPower;
	public Text txtStats_nextMaxLevel;
	public Text txtStats_nextHP;
	public Text txtStats_nextAtt;
	public Text txtStats_nextSkl;
	public Text txtStats_nextDef;
	public Text txtStats_nextSpeed;
	public Text txtStats_nextPower;
	public Text txtHeroClass;
	public Text txtHeroName;
	public GameObject m_RankupStarAnim;
	public RankStars starsCurrent;
	public SpriteSwapper rarityGemImage;
	public RarityBanner m_RarityBanner;
	public SkeletonAnimation m_RankupSpine;
}
