using UnityEngine;
using UnityEngine.UI;

// A mail row's scene references and the letter it shows.
public partial class listItem_Mail
{
	public Image m_Background;
	public Text m_TxtHead;
	public Text m_TxtBody;
	public Text m_DateText;
	public Button m_ButtonRead;
	public Button m_ButtonClose;
	public GameObject m_RewardPanel;
	public ScrollBox m_RewardScrollBox;

	private MailScrollBoxData m_MailData;
	private Mail m_MailItem;
}
