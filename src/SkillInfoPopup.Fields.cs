using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// The skill info popup of the hero collection: the skill's texts and level labels, the cost and
// required level, the upgrade and unlock sequences, and the tutorial's upgrade flag.
public partial class SkillInfoPopup
{
	private bool m_waitingForServer;

	public bool m_PlayingUpgradeSequence;
	public bool tutSkillIsUpgraded;

	public Text m_DescriptionText;
	public Text m_CooldownText;
	public ContextualTooltip m_ContextualTooltip;
	public Text m_NextLevelText;
	public GameObject m_FirstLevelLabel;
	public GameObject m_NextLevelLabel;
	public GameObject m_MaxLevelLabel;
	public Text m_GemInstructionText;
	public Text m_CostText;
	public GameObject m_RequiredLevelPanel;
	public Text m_RequiredLevelText;
	public RectTransform m_UpgradeButtonFX;
	public SkeletonGraphic m_UpgradeOutroFX;
	public RectTransform m_PetInfoReference;
	public UIAnimationSequence m_UpgradeAnimationSequence;
	public UIAnimationSequence m_UnlockAnimationSequence;
}
