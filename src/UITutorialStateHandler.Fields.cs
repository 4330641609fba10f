using UnityEngine;
using UnityEngine.UI;

// The tutorial state of one UI element: its type and the nested handlers' types, the buttons that
// the tutorial turns on and off, whether it greys out when off, and its glow and arrow with where
// they sit.
public partial class UITutorialStateHandler
{
	[SerializeField]
	private UITutorialType m_UIType;
	[SerializeField]
	private UITutorialStateHandler[] m_NestedHandlers = new UITutorialStateHandler[0];
	[SerializeField]
	private Button m_TutorialTargetButton;
	[SerializeField]
	private Button m_TutorialTargetButton2;
	[SerializeField]
	private Core.UI.ButtonBehaviour m_TutorialTargetNestingButton;
	[SerializeField]
	private bool m_Desaturate;
	[SerializeField]
	private Vector2 m_IndicatorOffset;
	[SerializeField]
	private Vector2 m_GlowThicknessAdjustment;

	private UITutorialType[] m_UITypes;
	private bool m_Glowing;
	private GameObject m_Glow;
	private bool m_Indicated;
	private GameObject m_Indicator;
}
