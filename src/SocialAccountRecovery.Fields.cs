using UnityEngine;

// The social account recovery's scene references and state: the recovery popup, its parent, and the
// tooltip shown when the social app is missing; the one instance and whether its popup is open.
public partial class SocialAccountRecovery
{
	private static SocialAccountRecovery s_AccountRecovery;
	private static bool s_AccountRecoveryPopupOpen;

	[SerializeField] private AccountRecoveryPopup m_SocialAccountPopup;
	[SerializeField] private GameObject m_RecoveryParent;
	[SerializeField] private GameObject m_WeChatNotInstalledTooltip;
}
