using UnityEngine;
using UnityEngine.UI;

// A speech bubble over a fighter: its image, text and tint, the canvas it is placed on, the fighter
// and which side it faces, how long it shows after its delay, and its fades.
public partial class DialoguePanel
{
	[SerializeField]
	private RectTransform m_Image;
	[SerializeField]
	private Text m_Text;
	[SerializeField]
	private UITintable m_Tint;

	private Canvas m_Canvas;
	private RectTransform m_RectTransform;
	private BattleChar m_BattleChar;
	private float m_TeamMultiplyer;
	private bool m_IsActive;
	private float m_Timer;
	private float m_Duration;
	private float m_ResponseDelay;
	private bool m_FadingIn;
	private bool m_FadingOut;
	private float m_FadeTimer;
}
