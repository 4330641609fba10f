using UnityEngine;
using UnityEngine.UI;

// GenericPopup's fields (the methods are in GenericPopup.cs): its title and message, and its three
// buttons (okay; yes and no), each with its parent, image and label.
public partial class GenericPopup
{
	[SerializeField]
	private Text m_TitleText;
	[SerializeField]
	private Text m_MessageText;

	[SerializeField]
	private GameObject m_OkayButtonParent;
	[SerializeField]
	private Button m_OkayButton;
	[SerializeField]
	private Image m_OkayImage;
	[SerializeField]
	private Text m_OkayText;

	[SerializeField]
	private GameObject m_YesButtonParent;
	[SerializeField]
	private Button m_YesButton;
	[SerializeField]
	private Image m_YesImage;
	[SerializeField]
	private Text m_YesText;

	[SerializeField]
	private GameObject m_NoButtonParent;
	[SerializeField]
	private Button m_NoButton;
	[SerializeField]
	private Image m_NoImage;
	[SerializeField]
	private Text m_NoText;
}
