/*
 * Drives an account-recovery popup that links the local player to a Facebook or WeChat identity. A
 * login button greys itself out and starts a coroutine that waits for a local user. It then gets a
 * social ID and asks the server which account, if any, is already linked to it. The server's reply
 * chooses one of three outcomes: closing the popup, showing a conflict layout, or showing a bind
 * layout. From the conflict layout, a confirmation step either binds the social ID to the current
 * account or switches to the conflicting account through a restart. The fields m_ConflictedID,
 * m_SavedName, m_SavedLevel and weChatIDFromJson carry state between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Facebook.Unity;

using Newtonsoft.Json.Linq;

using I2.Loc;

using ServerObjects;

public partial class AccountRecoveryPopup : MonoBehaviour
{
  /// <summary>
  /// Shows only the login layout and re-enables both login buttons. A popup reopened after an
  /// earlier attempt therefore starts from a clean state.
  /// </summary>
  public void OpenRecoveryPopup()
  {
    m_LayoutLogin.SetActive(true);
    m_LayoutAccountFound.SetActive(false);
    m_LayoutBind.SetActive(false);
    m_LayoutRestartRequired.SetActive(false);
    m_LayoutConfirmOverride.SetActive(false);

    m_LoadingText.SetActive(false);

    m_FacebookLoginButton.enabled = true;
    UIDesaturater.SetDesaturated(m_FacebookLoginButton.gameObject, false);

    m_WeChatLoginButton.enabled = true;
    UIDesaturater.SetDesaturated(m_WeChatLoginButton.gameObject, false);
  }

  /// <summary>
  /// Clears the static open flag in SocialAccountRecovery and then animates the popup closed. Every
  /// successful path in this class ends here.
  /// </summary>
  public void ButtonClosePopup()
  {
    SocialAccountRecovery.AccountRecoveryDisabled();
    ZoopAnimation.StartZoop(this.gameObject, false);
  }

  /// <summary>
  /// Disabling and greying the button blocks repeat taps while the login and server calls are in
  /// flight. Only the failure branches of the check callbacks turn it back on.
  /// </summary>
  public void ButtonFacebook()
  {
    m_LoadingText.SetActive(true);
    m_FacebookLoginButton.enabled = false;
    UIDesaturater.SetDesaturated(m_FacebookLoginButton.gameObject, true);

    StartCoroutine(WaitForLocalLogin(true));
  }

  /// <summary>
  /// Waits frame by frame until BlitzHelper.currentUser exists. The server replies are later
  /// compared against that user's ID, which needs a user to be present.
  /// </summary>
  private IEnumerator WaitForLocalLogin(bool facebookButton)
  {
    LoadingManager.Instance.ShowSmallLoad();

    yield return new WaitUntil(CurrentUserValid);

    if (facebookButton)
    {
      if (!FB.IsLoggedIn)
      {
        List<string> permissions = new List<string>();
        permissions.Add("public_profile");
        permissions.Add("email");
        FB.LogInWithReadPermissions(permissions, FacebookAuthCallback);
      }
      else
      {
        // Passing null is harmless because FacebookAuthCallback checks only FB.IsLoggedIn and
        // never reads its argument.
        FacebookAuthCallback(null);
      }
    }
    else
    {
      WeChatTryToLogin();
    }
  }

  private bool CurrentUserValid()
  {
    return !(BlitzHelper.currentUser == null);
  }

  /// <summary>
  /// Keeps the conflicting account's name and level so that ButtonConflictOverwrite can show them
  /// in its confirmation text. Without a current user, the local line falls back to " " and level
  /// 0.
  /// </summary>
  private void DisplayConflict(string conflictName, int conflictLevel, int conflictID, bool isFacebook)
  {
    m_SavedName = GameUtil.DecodeNonAsciiString(conflictName);
    m_SavedLevel = conflictLevel;
    m_SavedUserID = conflictID;

    m_LayoutLogin.SetActive(false);
    m_LayoutAccountFound.SetActive(true);
    m_LayoutBind.SetActive(false);
    m_LayoutConfirmOverride.SetActive(false);
    m_LayoutRestartRequired.SetActive(false);

    if (isFacebook)
    {
      LocUtil.LocalizeAndAssignText(m_AccountFoundIn, "TXT_SCRIPTS_AccountRecovery_AccountFound_DescriptionFacebook");
    }
    else
    {
      LocUtil.LocalizeAndAssignText(m_AccountFoundIn, "TXT_SCRIPTS_AccountRecovery_AccountFound_DescriptionWeChat");
    }

    LocUtil.LocalizeAndAssignText(
      m_LocalAccount,
      "TXT_UI_AccountRecovery_AccountFound_AccountNameLevel",
      (BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetUsername() : " "),
      (BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0));
    LocUtil.LocalizeAndAssignText(m_SavedAccount, "TXT_UI_AccountRecovery_AccountFound_AccountNameLevel", m_SavedName, m_SavedLevel);
  }

  private void DisplayBind(bool isFacebook)
  {
    m_LayoutLogin.SetActive(false);
    m_LayoutAccountFound.SetActive(false);
    m_LayoutBind.SetActive(true);
    m_LayoutRestartRequired.SetActive(false);
    m_LayoutConfirmOverride.SetActive(false);

    if (isFacebook)
    {
      LocUtil.LocalizeAndAssignText(m_NoAccountBound, "TXT_SCRIPTS_AccountRecovery_BindAccount_DescriptionFacebook");
    }
    else
    {
      LocUtil.LocalizeAndAssignText(m_NoAccountBound, "TXT_SCRIPTS_AccountRecovery_BindAccount_DescriptionWeChat");
    }
  }

  private void DisplayRestartRequired()
  {
    m_LayoutLogin.SetActive(false);
    m_LayoutAccountFound.SetActive(false);
    m_LayoutBind.SetActive(false);
    m_LayoutRestartRequired.SetActive(true);
    m_LayoutConfirmOverride.SetActive(false);
  }

  /// <summary>
  /// Public entry that forwards an external login result into the same handling as the coroutine
  /// path.
  /// </summary>
  public void FacebookCallback(ILoginResult result)
  {
    FacebookAuthCallback(result);
  }

  /// <summary>
  /// Sends the Facebook user ID under the "fb" type. A conflict whose userID equals the current
  /// user's ID means the account is already linked, so the popup simply closes. Any other conflict
  /// is shown for the player to resolve. No conflict means nothing is linked yet, so binding is
  /// offered. A failed reply or a login that did not happen restores the button.
  /// </summary>
  private void FacebookAuthCallback(ILoginResult result)
  {
    if (FB.IsLoggedIn)
    {
      AccessToken aToken = AccessToken.CurrentAccessToken;
      ServerManager.Instance.SendMSG_checkLinkedAccounts("fb", aToken.UserId, (ServerObj_Response response) =>
      {
        if (response.success)
        {
          if (response.accountConflicts != null)
          {
            // Stored here because ButtonRestartOkay later switches to this ID.
            m_ConflictedID = response.accountConflicts.userID;
            if (m_ConflictedID == BlitzHelper.currentUser.ID)
            {
              ButtonClosePopup();
            }
            else
            {
              DisplayConflict(response.accountConflicts.username, response.accountConflicts.level, response.accountConflicts.userID, true);
            }
          }
          else
          {
            DisplayBind(true);
          }
        }
        else
        {
          m_LoadingText.SetActive(false);
          m_FacebookLoginButton.enabled = true;
          UIDesaturater.SetDesaturated(m_FacebookLoginButton.gameObject, false);
        }
      });
    }
    else
    {
      m_LoadingText.SetActive(false);
      m_FacebookLoginButton.enabled = true;
      UIDesaturater.SetDesaturated(m_FacebookLoginButton.gameObject, false);
    }
  }

  /// <summary>
  /// The confirmation text shows the local account's name and level. Confirming only shows the
  /// restart layout; the actual account switch waits for ButtonRestartOkay.
  /// </summary>
  public void ButtonConflictRecover()
  {
    string confirmMessage = string.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Overwrite_SavedAccount,
      (BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetUsername() : " "),
      (BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0));

    ConfirmOverride(confirmMessage, ConflictRecover);
  }

  private void ConflictRecover()
  {
    DisplayRestartRequired();
  }

  /// <summary>
  /// A WeChat ID read by OnGetWeChatUserInfoSuccessful, when it differs from Core.Str.EMPTY, routes
  /// the bind to WeChat. Otherwise the bind goes to Facebook.
  /// </summary>
  public void ButtonConflictOverwrite()
  {
    string confirmMessage = string.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Overwrite_SavedAccount, m_SavedName, m_SavedLevel);

    if (weChatIDFromJson != Core.Str.EMPTY)
    {
      ConfirmOverride(confirmMessage, ButtonBindWeChat);
    }
    else
    {
      ConfirmOverride(confirmMessage, ButtonBindFacebook);
    }
  }

  /// <summary>
  /// Saves the conflicting account's ID under "userID" and on the current user, then restarts the
  /// game with that account. This relies on m_ConflictedID having been set by a check callback.
  /// </summary>
  public void ButtonRestartOkay()
  {
    BlitzPlayerPrefs.SetInt("userID", m_ConflictedID);
    BlitzHelper.currentUser.ID = m_ConflictedID;
    StartSceneManager.RestartGame();
  }

  /// <summary>
  /// Links the Facebook ID to the current account and closes the popup once the server reports
  /// success. On failure the popup stays on the confirmation layout.
  /// </summary>
  public void ButtonBindFacebook()
  {
    if (FB.IsLoggedIn)
    {
      AccessToken aToken = AccessToken.CurrentAccessToken;
      ServerManager.Instance.SendMSG_LinkAccount("fb", aToken.UserId, (ServerObj_Response response2) =>
      {
        if (response2.success)
        {
          ButtonClosePopup();
        }
      });
    }
  }

  /// <summary>
  /// The Okay button is shared by the recover and overwrite confirmations. Removing all listeners
  /// first ensures that only the most recently requested action runs.
  /// </summary>
  private void ConfirmOverride(string description, UnityAction confirmMethod)
  {
    m_LayoutLogin.SetActive(false);
    m_LayoutAccountFound.SetActive(false);
    m_LayoutBind.SetActive(false);
    m_LayoutRestartRequired.SetActive(false);
    m_LayoutConfirmOverride.SetActive(true);

    m_ConfirmOverride.text = description;

    m_ConfirmationOkayButton.onClick.RemoveAllListeners();
    m_ConfirmationOkayButton.onClick.AddListener(confirmMethod);
  }

  /// <summary>
  /// Backs out of the confirmation to the account-found layout, keeping the saved conflict data.
  /// </summary>
  public void ButtonCancelOverride()
  {
    m_LayoutLogin.SetActive(false);
    m_LayoutAccountFound.SetActive(true);
    m_LayoutBind.SetActive(false);
    m_LayoutRestartRequired.SetActive(false);
    m_LayoutConfirmOverride.SetActive(false);
  }

  public void ButtonWeChat()
  {
    m_LoadingText.SetActive(true);
    m_WeChatLoginButton.enabled = false;
    UIDesaturater.SetDesaturated(m_WeChatLoginButton.gameObject, true);

    StartCoroutine(WaitForLocalLogin(false));
  }

  /// <summary>
  /// Subscribes to the static login events before calling Login. Each of the two handlers removes
  /// both subscriptions, so a single result detaches them.
  /// </summary>
  private void WeChatTryToLogin()
  {
    bool loggedIn = CMPLoginUtils.Instance.HasLogin(WE_CHAT_LOGIN_TYPE);
    Debug.LogFormat("WeChat button clicked, logged in: {0}", loggedIn);

    Debug.LogFormat("Logging in to WeChat");
    CMPLoginUtils.OnLoginSuccess += OnWeChatLoginSuccessful;
    CMPLoginUtils.OnLoginFail += OnWeChatLoginFailed;
    CMPLoginUtils.Instance.Login(WE_CHAT_LOGIN_TYPE);
  }

  /// <summary>
  /// Public entry that skips the login step and treats the message as user-info JSON.
  /// </summary>
  public void WeChatLoginCallback(string message)
  {
    OnGetWeChatUserInfoSuccessful(message);
  }

  /// <summary>
  /// Swaps the login subscriptions for user-info ones and then asks for the player's WeChat
  /// profile.
  /// </summary>
  private void OnWeChatLoginSuccessful(string message)
  {
    CMPLoginUtils.OnLoginSuccess -= OnWeChatLoginSuccessful;
    CMPLoginUtils.OnLoginFail -= OnWeChatLoginFailed;

    CMPLoginUtils.OnGetUserInfoSuccess += OnGetWeChatUserInfoSuccessful;
    CMPLoginUtils.OnGetUserInfoFail += OnGetWeChatUserInfoFailed;

    Debug.LogFormat("Getting WeChat user info");
    CMPLoginUtils.Instance.GetUserInfo(WE_CHAT_LOGIN_TYPE);
  }

  private void OnWeChatLoginFailed(string message)
  {
    CMPLoginUtils.OnLoginSuccess -= OnWeChatLoginSuccessful;
    CMPLoginUtils.OnLoginFail -= OnWeChatLoginFailed;

    PopupManager.Instance().NewOkayPopup("WeChat Login failed", "WeChat login failed with message: " + message);
  }

  /// <summary>
  /// Parses the profile JSON and reads platformContent.unionid into weChatIDFromJson. That value is
  /// sent under the "we" type here and reused by ButtonBindWeChat and ButtonConflictOverwrite.
  /// Unlike the Facebook path, this callback also accepts a null response and treats it as a
  /// failure.
  /// </summary>
  private void OnGetWeChatUserInfoSuccessful(string message)
  {
    CMPLoginUtils.OnGetUserInfoSuccess -= OnGetWeChatUserInfoSuccessful;
    CMPLoginUtils.OnGetUserInfoFail -= OnGetWeChatUserInfoFailed;

    JToken jToken = JToken.Parse(message);
    JToken platformContent = jToken["platformContent"];
    weChatIDFromJson = platformContent["unionid"].ToObject<string>();

    ServerManager.Instance.SendMSG_checkLinkedAccounts("we", weChatIDFromJson, (ServerObj_Response checkLinkResponse) =>
    {
      if (checkLinkResponse != null && checkLinkResponse.success)
      {
        if (checkLinkResponse.accountConflicts != null)
        {
          m_ConflictedID = checkLinkResponse.accountConflicts.userID;
          if (m_ConflictedID == BlitzHelper.currentUser.ID)
          {
            ButtonClosePopup();
            if (Tooltip.Exists())
            {
              Tooltip.Get().OpenTooltip("WeChatAlreadyLinked");
            }
          }
          else
          {
            // The popup object may be inactive by the time this reply arrives, so it is
            // reactivated before a layout is shown.
            if (!this.gameObject.activeSelf)
            {
              this.gameObject.SetActive(true);
            }
            DisplayConflict(checkLinkResponse.accountConflicts.username, checkLinkResponse.accountConflicts.level, checkLinkResponse.accountConflicts.userID, false);
          }
        }
        else
        {
          if (!this.gameObject.activeSelf)
          {
            this.gameObject.SetActive(true);
          }
          DisplayBind(false);
        }
      }
      else
      {
        m_LoadingText.SetActive(false);
        m_WeChatLoginButton.enabled = true;
        UIDesaturater.SetDesaturated(m_WeChatLoginButton.gameObject, false);
      }
    });
  }

  private void OnGetWeChatUserInfoFailed(string message)
  {
    CMPLoginUtils.OnGetUserInfoSuccess -= OnGetWeChatUserInfoSuccessful;
    CMPLoginUtils.OnGetUserInfoFail -= OnGetWeChatUserInfoFailed;

    PopupManager.Instance().NewOkayPopup("WeChat Login failed", "WeChat get user info failed with message: " + message);
  }

  /// <summary>
  /// Links the stored WeChat ID to the current account and closes the popup on success.
  /// </summary>
  public void ButtonBindWeChat()
  {
    ServerManager.Instance.SendMSG_LinkAccount("we", weChatIDFromJson, (ServerObj_Response loginResponse) =>
    {
      if (loginResponse != null && loginResponse.success)
      {
        ButtonClosePopup();
      }
    });
  }
}
