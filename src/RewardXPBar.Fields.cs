using UnityEngine;
using UnityEngine.UI;

// The bar's images, the tick effect and where it spawns, the fill curve, and the state of the
// running fill: the character, the XP at the start and end, the level reached and the timer.
public partial class RewardXPBar
{
	public Image m_XPBar;
	public Image m_GainedXPBar;
	public Text m_XPText;
	public RectTransform m_FXAnchor;
	public GameObject m_TickFXPrefab;
	public AnimationCurve m_AnimationCurve;

	private Character m_Character;
	private bool m_Animating;
	private int m_StartingTotalXP;
	private int m_FinalTotalXP;
	private int m_GainedXP;
	private int m_CurrentLevel;
	private int m_CurrentLevelTotalXP;
	private int m_LevelUpXP;
	private float m_Timer;
	private float m_AnimationDuration;
	private float m_LastTickAtFillAmount;
}
