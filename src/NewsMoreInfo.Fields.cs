using UnityEngine;
using UnityEngine.UI;

// The news "more info" page's scene references: its title, date, picture and text, and the scroll
// view with its edge gradients.
public partial class NewsMoreInfo
{
	[SerializeField] private Text m_TitleText;
	[SerializeField] private Text m_DateText;
	[SerializeField] private SpriteSwapper m_MainImage;
	[SerializeField] private Text m_BodyText;
	[SerializeField] private ScrollRect m_ScrollRect;
	[SerializeField] private GameObject m_TopGradient;
	[SerializeField] private GameObject m_BottomGradient;
}
