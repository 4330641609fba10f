using UnityEngine;
using UnityEngine.UI;

// A hero in the battle rewards: portrait, XP bar and texts, the XP event and VIP bonus banners with
// their multipliers, and the level-up effect.
public partial class listItem_RewardUnit
{
	public SimpleCharacterPortrait m_CharacterPortrait;
	public RewardXPBar m_ExpBar;
	public Text m_TxtExp;
	public Text m_TxtLvl;
	public Text m_HeroPower;
	public Text m_VIPTextAddition;
	public Text m_BonusXPText;
	public GameObject m_BonusXPBanner;
	public GameObject m_BonusLegendaryBanner;
	public GameObject m_VIPIcon;
	public GameObject m_LevelUpFX;
	public GameObject mPrefabFXNumberCount;

	private Character m_Character;
	private int m_newXp;
	private bool m_XPEventMultiplierEnabled;
	private bool m_VIPMultiplierEnabled;
	private float m_XPEventMultiplier;
	private float m_VIPMultiplier;
}
