using UnityEngine;
using UnityEngine.UI;

// The popup of one talent: the talent and its place in the tree, its texts and icons, and the
// upgrade button with its cost.
public partial class subMenu_TalentInfoPopup
{
	private GSTalent m_Talent;
	private GSTalentPreset m_Preset;
	private Character m_Character;
	private subMenu_Talents m_Parent;
	private int m_Level;
	private int m_MaxLevel;
	private int m_Row;
	private int m_Column;
	private bool m_Unlocked;
	private bool m_CanAffordUpgrade;
	private bool m_UpgradePending;

	public Text m_TitleText;
	public Text m_LevelText;
	public Text m_Description;
	public Text m_NextLevelDescription;
	public Text m_UnlockDescription;
	public Text m_TalentPointCostText;
	public Text m_UpgradeText;
	public Text m_UpgradeCostText;
	public SpriteSwapper m_Icon;
	public Image m_LockIcon;
	public Text m_NextLevelTitle;
	public GameObject m_TalentPointContainer;
	public GameObject m_UpgradeCostContainer;
	public GameObject m_ArrowIcon;
	public GameObject m_IconContainer;
	public Image m_Background;
	public Image m_Glow;
	public Image m_Mask;
	public Button m_UpgradeButton;
	public UIAnimationSequence m_UpgradeFxSequence;
}
