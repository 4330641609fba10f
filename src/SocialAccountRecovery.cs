/*
 * Provides the entry point for account recovery. It keeps a static flag saying whether the popup
 * is open and a static reference to the last enabled instance. The popup opens only when WeChat is
 * installed; otherwise a tooltip is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class SocialAccountRecovery : MonoBehaviour
{
  public static bool AccountRecoveryPopupOpen
  {
    get { return s_AccountRecoveryPopupOpen; }
    private set { s_AccountRecoveryPopupOpen = value; }
  }

  public static SocialAccountRecovery AccountRecovery
  {
    get { return s_AccountRecovery; }
    private set { s_AccountRecovery = value; }
  }

  private void OnEnable()
  {
    EnableAccountRecovery(true);

    AccountRecovery = this;
    AccountRecoveryPopupOpen = false;
    m_SocialAccountPopup.gameObject.SetActive(false);
  }

  public void EnableAccountRecovery(bool enable)
  {
    if (m_RecoveryParent != null)
    {
      m_RecoveryParent.SetActive(enable);
    }
  }

  public static void AccountRecoveryDisabled()
  {
    s_AccountRecoveryPopupOpen = false;
  }

  public void ButtonRecovery()
  {
    if (CMPShareUtils.Instance.IsWechatInstalled())
    {
      AccountRecoveryPopupOpen = true;
      ZoopAnimation.StartZoop(m_SocialAccountPopup.gameObject, true);
      // The popup is zooped in and its layouts are reset. AccountRecoveryDisabled clears the flag
      // again when the popup closes.
      m_SocialAccountPopup.OpenRecoveryPopup();
    }
    else
    {
      ZoopAnimation.StartZoop(m_WeChatNotInstalledTooltip, true);
    }
  }

  private void OnDisable()
  {
    AccountRecoveryPopupOpen = false;
  }

  /// <summary>
  /// Destroys the object held in the static AccountRecovery reference, which is the last enabled
  /// instance and not necessarily this one.
  /// </summary>
  public void CleanUp()
  {
    Destroy(AccountRecovery.gameObject);
  }
}
