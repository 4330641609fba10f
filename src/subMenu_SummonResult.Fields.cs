using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// The result of a summon: the hero's name, rarity and story, its skills, the hero pieces counted up
// toward the next rank, and the "new hero" animations.
public partial class subMenu_SummonResult
{
	private static Character lastSummonedCharacter;
	private static string rateTitle;
	private static bool summonedEpicOrBetter;

	private bool m_newHero;
	private bool m_doHeroAnim;
	private bool m_activated;
	private float m_Duration;
	private GSCharacterRankUp m_RankupCraftReq;
	private int m_NewPieceCount = -1;
	private int m_OldPieceCount;
	private float m_CurrentPieceCount;
	private SkeletonAnimation newHeroTextAnimation;
	private SkeletonAnimation newHeroAnimation;

	public SummonPortalBehaviour m_SummonPortal;
	public int m_TokenCount;

	public Text m_Rarity2;
	public Image m_RarityBanner;
	public SpriteSwapper m_PropertyImage;
	public Text m_TxtName;
	public Text m_TxtBottom;
	public Text m_TxtDescFront;
	public Text txtHeroPieces;
	public Image m_RankBar;
	public SummonerSkillBox[] m_SkillBoxes = new SummonerSkillBox[0];
	public ContextualTooltip[] m_ContextualTooltips = new ContextualTooltip[0];
	public GameObject m_NewBanner;
	public GameObject m_NewHeroTextObject;
	public GameObject m_NewHeroTextAnimationParent;
	public GameObject m_SkillSection;
	public GameObject m_DuplicateResultSection;
	public GameObject m_HeroInfoBasicSection;
	public GameObject m_HeroInputBlocker;
	public GameObject m_MainBg;
	public ZoopAnimation m_Zoop;
}
