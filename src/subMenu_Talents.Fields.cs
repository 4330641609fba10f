/*
 * Holds the talents tab's state and widgets: the hero and its talent tree, exit and
 * purchase-pending flags, a tween for the rules button, five affinity colours, talent rows,
 * requirement lists and the popups it opens. Lists start empty so they are never null when created
 * from code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tweening;

// The talents tab of the hero collection: the hero's talent tree and its rows, the cost display of
// a new talent point, the popups, and the affinity colours.
public partial class subMenu_Talents
{
	/// <summary>
	/// Static readonly, so all instances share one key that cannot be reassigned after
	/// initialisation.
	/// </summary>
	private static readonly string s_TALENT_RULES_PREFERENCE_KEY = "TalentRulesShown";
	/// <summary>
	/// Static, so one dictionary is shared by every instance.
	/// </summary>
	private static Dictionary<string, Color> m_ColorConstants;

	private Character m_Character;
	private TalentTree m_TalentTree;
	private bool m_Exiting;
	private bool m_TalentPointPurchasePending;
	private ScaleTween m_RulesButtonTween;

	/// <summary>
	/// White until the Inspector sets them; Unity overwrites these initializers with serialized
	/// values on load.
	/// </summary>
	public Color m_ColorConstantDark = Color.white;
	public Color m_ColorConstantElemental = Color.white;
	public Color m_ColorConstantGaea = Color.white;
	public Color m_ColorConstantMirror = Color.white;
	public Color m_ColorConstantWyld = Color.white;

	public List<TalentRow> m_TalentRows = new List<TalentRow>();
	public Text m_UpgradesAvailableText;
	public Text m_TalentLevel;
	public Text m_TalentLevelMax;
	public Text m_ResetDescriptionText;
	public Text m_RequirementsDescription;
	public Button m_ResetButton;
	public Button m_CreateTalentPointButton;
	public GameObject m_CreateTalentPointFX;
	/// <summary>
	/// Five parallel lists, one each for containers, icons, numbers, dividers and tweens.
	/// </summary>
	public List<GameObject> m_RequirementContainer = new List<GameObject>();
	public List<SpriteSwapper> m_RequirementIcon = new List<SpriteSwapper>();
	public List<Text> m_RequirementNum = new List<Text>();
	public List<Text> m_RequirementDiv = new List<Text>();
	public List<ScaleTween> m_RequirementTweens = new List<ScaleTween>();
	public TooltipButton m_RulesButton;
	public subMenu_TalentInfoPopup m_TalentInfoPopup;
	public subMenu_TalentResetAdvanced m_TalentResetAdvancedPopup;
	public RectTransform m_TalentPointsIncreaseFxParent;
	public List<GameObject> m_UpgradeZoopTargets = new List<GameObject>();
}
