/*
 * Declares only state for Menu_HeroInfo. Private fields hold the character shown, whether it is
 * the local user's, its equipped pets and a running effect coroutine. Public fields hold the
 * scene-assigned widgets. The arrays start empty rather than null, so loops over them run zero
 * times when nothing has been assigned.
 */
using UnityEngine;
using UnityEngine.UI;

// The hero profile popup: the hero shown, its portraits, texts, stat and skill widgets, and the
// pets equipped to it.
public partial class Menu_HeroInfo
{
	private Character m_Character;
	private bool m_IsLocalUserCharacter;
	/// <summary>
	/// Empty rather than null, so Length checks and loops work before any pets are set.
	/// </summary>
	private Pet[] m_EquippedPets = new Pet[0];
	/// <summary>
	/// -1 lies outside any array's range, so it marks that no pet index is active until one is set.
	/// </summary>
	private int m_ActivePetIndex = -1;
	/// <summary>
	/// Keeping the Coroutine handle lets it be passed to StopCoroutine later; it is null until one
	/// is stored.
	/// </summary>
	private Coroutine m_PetFxCoroutine;

	/// <summary>
	/// Public arrays also start empty, but Unity replaces them with whatever length the prefab
	/// serialized.
	/// </summary>
	public Button[] m_HeroRarityButtons = new Button[0];
	public Button m_HeroLevelButton;
	public Button m_PetButton;

	public SimpleCharacterPortrait m_HeroPortrait;
	public SimpleCharacterPortrait m_TokenPortrait;
	public Sprite[] m_TokenAffinityFrames = new Sprite[0];
	public Image m_TokenFrame;
	public Image m_BigGem;
	public Sprite[] m_RarityGems = new Sprite[0];
	public Text m_HeroPowerText;
	public Text m_HeroNameText;
	public Text m_HeroDescriptionText;
	public SpriteSwapper m_HeroPropertyImage;
	public TooltipButton m_HeroPropertyTooltip;
	public Text m_HeroRarityText;
	public Text m_HeroLevelText;
	public GameObject m_MaxLevelIcon;

	/// <summary>
	/// One listItem_HeroInfoStat field per stat, while the skills share the m_SkillWidgets array.
	/// </summary>
	public listItem_HeroInfoStat m_HpStat;
	public listItem_HeroInfoStat m_DefenseStat;
	public listItem_HeroInfoStat m_CritChanceStat;
	public listItem_HeroInfoStat m_CritDamageStat;
	public listItem_HeroInfoStat m_AttackStat;
	public listItem_HeroInfoStat m_SpeedStat;
	public listItem_HeroInfoStat m_SkillStat;
	public listItem_HeroInfoSkill[] m_SkillWidgets = new listItem_HeroInfoSkill[0];

	public Image m_SwapPetImage;
	public Animator m_PetEquipAnimator;
	public GameObject m_PetEquipFxPrefab;
	public Transform m_PetEquipFxParent;
	public GameObject m_NoPetImage;
	public SpriteSwapper m_PetImage;
	public GameObject m_PetLevelGradient;
	public Text m_PetLevelText;
	public SpriteSwapper m_PetRarityImage;
}
