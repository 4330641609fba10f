using UnityEngine;
using UnityEngine.UI;

// A hero piece icon: the hero it belongs to, its image and quantity, the looted state with its
// reset timer, and the fade-in animation with its effects.
public partial class listItem_HeroPiece
{
	private GSCharacter m_CachedCharacter;
	private int m_AffinityIndex = -1;
	public float m_ResetTime;
	private bool m_Animating;
	private float m_Timer;
	private AnimationCurve m_AnimationCurve;

	public SpriteSwapper m_Hero;
	public Text m_Quantity;
	public Image m_AlternateBackground;
	public UITintable m_Tint;
	public GameObject m_AnimationHitFX;
	public GameObject[] m_IdleFX = new GameObject[0];
	public GameObject m_LootResetPanel;
	public Text m_ResetTimer;
	public UIDesaturater m_Desaturater;
}
