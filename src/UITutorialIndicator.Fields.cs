using UnityEngine;
using UnityEngine.UI;

// The glows around the highlighted UI and the panel with the tutorial text.
public partial class UITutorialIndicator
{
	public RectTransform[] m_Glows;
	public GameObject m_TextPanel;
	public Text m_Text;
}
