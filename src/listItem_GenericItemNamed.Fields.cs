using UnityEngine;
using UnityEngine.UI;

// The named item's icon, backgrounds and quantity text, and the state of the pop-in animation.
public partial class listItem_GenericItemNamed
{
	public SpriteSwapper m_Img;
	public Image m_BackgroundImage;
	public Image m_AlternateBackground;
	public Text m_TxtQuantity;
	public UITintable m_Tint;
	public GameObject m_AnimationHitFX;

	private bool m_Animating;
	private float m_Timer;
	private AnimationCurve m_AnimationCurve;
}
