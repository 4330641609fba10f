using UnityEngine;
using UnityEngine.UI;

// The item's icon and backgrounds, the bonus banner, and the state of the pop-in animation.
public partial class listItem_GenericItem
{
	public SpriteSwapper m_Img;
	public Image m_BackgroundImage;
	public Image m_AlternateBackground;
	public UITintable m_Tint;
	public GameObject m_AnimationHitFX;
	public GameObject m_BonusBanner;
	public Text m_BonusQuantityText;

	private bool m_Animating;
	private float m_Timer;
	private AnimationCurve m_AnimationCurve;
}
