/*
 * Drives a multi-step popup that links the local player account to a Facebook or WeChat identity,
 * showing exactly one of the login, account-found, bind, confirm-override and restart-required
 * layouts at a time. A login button starts WaitForLocalLogin, which waits for the local user,
 * signs in to the chosen provider and asks the server through SendMSG_checkLinkedAccounts whether
 * that identity is already linked. A link to another user shows both accounts, no link shows the
 * bind step, and a link to the current user just closes the popup. The player's choice then goes
 * through ConfirmOverride, which either links the identity to this user or records the other
 * user's ID and restarts the game into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Facebook.Unity;
using I2.Loc;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class AccountRecoveryPopup : MonoBehaviour
{
   [SerializeField]
   private GameObject m_LayoutAccountFound;
   [SerializeField]
   private GameObject m_LayoutLogin;
   [SerializeField]
   private GameObject m_LayoutBind;
   [SerializeField]
   private GameObject m_LayoutRestartRequired;
   [SerializeField]
   private Text m_AccountFoundIn;
   [SerializeField]
   private Text m_NoAccountBound;
   [SerializeField]
   private Text m_LocalAccount;
   [SerializeField]
   private Text m_SavedAccount;
   [SerializeField]
   private Button m_FacebookLoginButton;
   [SerializeField]
   private Button m_WeChatLoginButton;
   [SerializeField]
   private GameObject m_LoadingText;
   [SerializeField]
   private Text m_ConfirmOverride;
   [SerializeField]
   private Button m_ConfirmationOkayButton;
   [SerializeField]
   private GameObject m_LayoutConfirmOverride;
   /// <summary>
   /// Name and level of the conflicting server account, kept so the overwrite confirmation can
   /// quote them after DisplayConflict has run.
   /// </summary>
   private String m_SavedName = Str.EMPTY;
   private int m_SavedLevel = -1;
   private int m_SavedUserID = -1;
   /// <summary>
   /// User ID from the last conflict response; ButtonRestartOkay switches the local player to it.
   /// </summary>
   private int m_ConflictedID;
   /// <summary>
   /// Login type passed to every CMPLoginUtils call in the WeChat chain.
   /// </summary>
   private const int WE_CHAT_LOGIN_TYPE = 1001;
   /// <summary>
   /// Union ID parsed from the WeChat user info. It stays empty until a WeChat lookup succeeds, and
   /// ButtonConflictOverwrite uses its emptiness to choose which provider to bind.
   /// </summary>
   private String weChatIDFromJson = Str.EMPTY;

   /// <summary>
   /// Resets to the login layout with both provider buttons clickable and undimmed, undoing any
   /// disabled state left by an earlier attempt.
   /// </summary>
   public void OpenRecoveryPopup() {
      this.m_LayoutLogin.SetActive(true);
      this.m_LayoutAccountFound.SetActive(false);
      this.m_LayoutBind.SetActive(false);
      this.m_LayoutRestartRequired.SetActive(false);
      this.m_LayoutConfirmOverride.SetActive(false);
      this.m_LoadingText.SetActive(false);
      this.m_FacebookLoginButton.enabled = true;
      UIDesaturater.SetDesaturated(this.m_FacebookLoginButton.gameObject, false);
      this.m_WeChatLoginButton.enabled = true;
      UIDesaturater.SetDesaturated(this.m_WeChatLoginButton.gameObject, false);
   }

   /// <summary>
   /// Tells SocialAccountRecovery that recovery is off, then animates the popup out, and
   /// ZoopAnimation deactivates it at the end.
   /// </summary>
   public void ButtonClosePopup() {
      SocialAccountRecovery.AccountRecoveryDisabled();
      ZoopAnimation.StartZoop(this.gameObject, false, null);
   }

   /// <summary>
   /// Disables and dims the Facebook button so it cannot be pressed twice while the login runs; the
   /// failure paths in FacebookAuthCallback restore it.
   /// </summary>
   public void ButtonFacebook() {
      this.m_LoadingText.SetActive(true);
      this.m_FacebookLoginButton.enabled = false;
      UIDesaturater.SetDesaturated(this.m_FacebookLoginButton.gameObject, true);
      this.StartCoroutine(this.WaitForLocalLogin(true));
   }

   /// <summary>
   /// Shared login sequence for both buttons. It waits for BlitzHelper.currentUser first because
   /// the callbacks compare the conflict's user ID with currentUser.ID and the account-found text
   /// shows its name and level.
   /// </summary>
   private IEnumerator WaitForLocalLogin(bool facebookButton) {
      Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6F, null, -1.0F);
      yield return new WaitUntil(new Func<Boolean>(this.CurrentUserValid));
      if(facebookButton) {
         // With an existing Facebook session the login dialog is skipped and the callback runs
         // directly. The callback reads FB.IsLoggedIn and the current access token, not its result
         // argument, so null carries nothing it needs.
         if(!FB.IsLoggedIn) {
            FB.LogInWithReadPermissions(new List<String> {"public_profile", "email"}, new FacebookDelegate<ILoginResult>(this.FacebookAuthCallback));
         } else {
            this.FacebookAuthCallback(null);
         }
      } else {
         this.WeChatTryToLogin();
      }

   }

   private bool CurrentUserValid() {
      return BlitzHelper.currentUser != null;
   }

   private void DisplayConflict(String conflictName, int conflictLevel, int conflictID, bool isFacebook) {
      this.m_SavedName = GameUtil.DecodeNonAsciiString(conflictName);
      this.m_SavedLevel = conflictLevel;
      this.m_SavedUserID = conflictID;
      this.m_LayoutLogin.SetActive(false);
      this.m_LayoutAccountFound.SetActive(true);
      this.m_LayoutBind.SetActive(false);
      this.m_LayoutConfirmOverride.SetActive(false);
      this.m_LayoutRestartRequired.SetActive(false);
      string accountFoundText = isFacebook?"TXT_SCRIPTS_AccountRecovery_AccountFound_DescriptionFacebook":"TXT_SCRIPTS_AccountRecovery_AccountFound_DescriptionWeChat";
      LocUtil.LocalizeAndAssignText(this.m_AccountFoundIn, accountFoundText, new object[0]);
      LocUtil.LocalizeAndAssignText(this.m_LocalAccount, "TXT_UI_AccountRecovery_AccountFound_AccountNameLevel", new object[]{(BlitzHelper.currentUser == null?" ":BlitzHelper.currentUser.GetUsername()), (BlitzHelper.currentUser == null?0:BlitzHelper.currentUser.GetLevel())});
      LocUtil.LocalizeAndAssignText(this.m_SavedAccount, "TXT_UI_AccountRecovery_AccountFound_AccountNameLevel", new object[]{this.m_SavedName, this.m_SavedLevel});
   }

   private void DisplayBind(bool isFacebook) {
      this.m_LayoutLogin.SetActive(false);
      this.m_LayoutAccountFound.SetActive(false);
      this.m_LayoutBind.SetActive(true);
      this.m_LayoutRestartRequired.SetActive(false);
      this.m_LayoutConfirmOverride.SetActive(false);
      string accountBoundText = isFacebook?"TXT_SCRIPTS_AccountRecovery_BindAccount_DescriptionFacebook":"TXT_SCRIPTS_AccountRecovery_BindAccount_DescriptionWeChat";
      LocUtil.LocalizeAndAssignText(this.m_NoAccountBound, accountBoundText, new object[0]);
   }

   private void DisplayRestartRequired() {
      this.m_LayoutLogin.SetActive(false);
      this.m_LayoutAccountFound.SetActive(false);
      this.m_LayoutBind.SetActive(false);
      this.m_LayoutRestartRequired.SetActive(true);
      this.m_LayoutConfirmOverride.SetActive(false);
   }

   public void FacebookCallback(ILoginResult result) {
      this.FacebookAuthCallback(result);
   }

   /// <summary>
   /// Sends the access token's user ID to the server under the "fb" type, and the reply picks the
   /// next layout. A conflict owned by another user shows DisplayConflict. A conflict owned by the
   /// current user means the identity is already linked here, so the popup closes. No conflict
   /// shows DisplayBind. A failed request or a missing session re-enables the Facebook button for
   /// another try.
   /// </summary>
   private void FacebookAuthCallback(ILoginResult result) {
      if(FB.IsLoggedIn) {
         AccessToken token = AccessToken.CurrentAccessToken;
         ServerManager.Instance.SendMSG_checkLinkedAccounts("fb", token.UserId, (response) => {
            if(response.success) {
               if(response.accountConflicts != null) {
                  this.m_ConflictedID = response.accountConflicts.userID;
                  if(this.m_ConflictedID == BlitzHelper.currentUser.ID) {
                     this.ButtonClosePopup();
                  } else {
                     this.DisplayConflict(response.accountConflicts.username, response.accountConflicts.level, response.accountConflicts.userID, true);
                  }
               } else {
                  this.DisplayBind(true);
               }
            } else {
               this.m_LoadingText.SetActive(false);
               this.m_FacebookLoginButton.enabled = true;
               UIDesaturater.SetDesaturated(this.m_FacebookLoginButton.gameObject, false);
            }

         });
      } else {
         this.m_LoadingText.SetActive(false);
         this.m_FacebookLoginButton.enabled = true;
         UIDesaturater.SetDesaturated(this.m_FacebookLoginButton.gameObject, false);
      }

   }

   /// <summary>
   /// Keep-the-saved-account path: the confirmation quotes the current local user, or a blank name
   /// and level 0 when there is none, and accepting it leads to the restart-required layout.
   /// </summary>
   public void ButtonConflictRecover() {
      String text = String.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Overwrite_SavedAccount, BlitzHelper.currentUser == null?" ":BlitzHelper.currentUser.GetUsername(), BlitzHelper.currentUser == null?0:BlitzHelper.currentUser.GetLevel());
      this.ConfirmOverride(text, new UnityAction(this.ConflictRecover));
   }

   private void ConflictRecover() {
      this.DisplayRestartRequired();
   }

   /// <summary>
   /// Overwrite path: the confirmation quotes the conflicting account, and accepting it links the
   /// identity to the current user. A non-empty WeChat union ID selects ButtonBindWeChat; otherwise
   /// ButtonBindFacebook is used.
   /// </summary>
   public void ButtonConflictOverwrite() {
      String text = String.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Overwrite_SavedAccount, this.m_SavedName, this.m_SavedLevel);
      if(this.weChatIDFromJson != Str.EMPTY) {
         this.ConfirmOverride(text, new UnityAction(this.ButtonBindWeChat));
      } else {
         this.ConfirmOverride(text, new UnityAction(this.ButtonBindFacebook));
      }

   }

   /// <summary>
   /// Writes the conflicting ID to the "userID" player pref and to the in-memory user before
   /// restarting, so the game comes back up as that account. m_ConflictedID must already have been
   /// set by a conflict response.
   /// </summary>
   public void ButtonRestartOkay() {
      BlitzPlayerPrefs.SetInt("userID", this.m_ConflictedID);
      BlitzHelper.currentUser.ID = this.m_ConflictedID;
      StartSceneManager.RestartGame();
   }

   /// <summary>
   /// Links the signed-in Facebook identity to the current user. Without a session nothing happens,
   /// and after a failed response the popup stays open.
   /// </summary>
   public void ButtonBindFacebook() {
      if(FB.IsLoggedIn) {
         AccessToken token = AccessToken.CurrentAccessToken;
         ServerManager.Instance.SendMSG_LinkAccount("fb", token.UserId, (response) => {
            if(response.success) {
               this.ButtonClosePopup();
            }

         });
      }

   }

   /// <summary>
   /// Swaps to the confirm layout and rebinds the OK button. The old listeners are removed first
   /// because this button serves both the recover and the overwrite paths; otherwise one press
   /// would run every action registered so far.
   /// </summary>
   private void ConfirmOverride(String description, UnityAction AcceptConflict) {
      this.m_LayoutLogin.SetActive(false);
      this.m_LayoutAccountFound.SetActive(false);
      this.m_LayoutBind.SetActive(false);
      this.m_LayoutRestartRequired.SetActive(false);
      this.m_LayoutConfirmOverride.SetActive(true);
      this.m_ConfirmOverride.text = description;
      this.m_ConfirmationOkayButton.onClick.RemoveAllListeners();
      this.m_ConfirmationOkayButton.onClick.AddListener(AcceptConflict);
   }

   /// <summary>
   /// Goes back from the confirmation to the account-found layout, whose texts DisplayConflict has
   /// already filled.
   /// </summary>
   public void ButtonCancelOverride() {
      this.m_LayoutLogin.SetActive(false);
      this.m_LayoutAccountFound.SetActive(true);
      this.m_LayoutBind.SetActive(false);
      this.m_LayoutRestartRequired.SetActive(false);
      this.m_LayoutConfirmOverride.SetActive(false);
   }

   public void ButtonWeChat() {
      this.m_LoadingText.SetActive(true);
      this.m_WeChatLoginButton.enabled = false;
      UIDesaturater.SetDesaturated(this.m_WeChatLoginButton.gameObject, true);
      this.StartCoroutine(this.WaitForLocalLogin(false));
   }

   /// <summary>
   /// Starts the WeChat chain by subscribing to the login result events and then requesting a
   /// login. Each handler later unsubscribes both events of its pair, so they do not stay attached
   /// after the attempt.
   /// </summary>
   private void WeChatTryToLogin() {
      bool logged_in = CMPLoginUtils.Instance.HasLogin(WE_CHAT_LOGIN_TYPE);
      Debug.LogFormat("WeChat button clicked, logged in: {0}", new object[]{logged_in});
      Debug.LogFormat("Logging in to WeChat", new object[0]);
      CMPLoginUtils.OnLoginSuccess += new Action<String>(this.OnWeChatLoginSuccessful);
      CMPLoginUtils.OnLoginFail += new Action<String>(this.OnWeChatLoginFailed);
      CMPLoginUtils.Instance.Login(WE_CHAT_LOGIN_TYPE);
   }

   /// <summary>
   /// Public entry that treats the message as a finished user-info payload and skips the login
   /// step.
   /// </summary>
   public void WeChatLoginCallback(String message) {
      this.OnGetWeChatUserInfoSuccessful(message);
   }

   /// <summary>
   /// The login succeeded, so the login handlers are swapped for the user-info handlers and the
   /// user info is requested.
   /// </summary>
   private void OnWeChatLoginSuccessful(String message) {
      CMPLoginUtils.OnLoginSuccess -= new Action<String>(this.OnWeChatLoginSuccessful);
      CMPLoginUtils.OnLoginFail -= new Action<String>(this.OnWeChatLoginFailed);
      CMPLoginUtils.OnGetUserInfoSuccess += new Action<String>(this.OnGetWeChatUserInfoSuccessful);
      CMPLoginUtils.OnGetUserInfoFail += new Action<String>(this.OnGetWeChatUserInfoFailed);
      Debug.LogFormat("Getting WeChat user info", new object[0]);
      CMPLoginUtils.Instance.GetUserInfo(WE_CHAT_LOGIN_TYPE);
   }

   private void OnWeChatLoginFailed(String message) {
      CMPLoginUtils.OnLoginSuccess -= new Action<String>(this.OnWeChatLoginSuccessful);
      CMPLoginUtils.OnLoginFail -= new Action<String>(this.OnWeChatLoginFailed);
      PopupManager.Instance().NewOkayPopup("WeChat Login failed", "WeChat login failed with message: " + message);
   }

   /// <summary>
   /// Expects JSON shaped like {"platformContent": {"unionid": ...}} and keeps that union ID. The
   /// server check then branches the same way as the Facebook path, with two differences: an
   /// already-linked match also opens the "WeChatAlreadyLinked" tooltip, and the popup is
   /// reactivated before a layout is shown, because this reply can arrive while the popup is
   /// hidden.
   /// </summary>
   private void OnGetWeChatUserInfoSuccessful(String message) {
      CMPLoginUtils.OnGetUserInfoSuccess -= new Action<String>(this.OnGetWeChatUserInfoSuccessful);
      CMPLoginUtils.OnGetUserInfoFail -= new Action<String>(this.OnGetWeChatUserInfoFailed);
      JToken serverResponse = JToken.Parse(message);
      JToken weChatResponse = serverResponse["platformContent"];
      this.weChatIDFromJson = weChatResponse["unionid"].ToObject<String>();
      ServerManager.Instance.SendMSG_checkLinkedAccounts("we", this.weChatIDFromJson, (checkLinkResponse) => {
         if(checkLinkResponse != null && checkLinkResponse.success) {
            if(checkLinkResponse.accountConflicts != null) {
               this.m_ConflictedID = checkLinkResponse.accountConflicts.userID;
               if(this.m_ConflictedID == BlitzHelper.currentUser.ID) {
                  this.ButtonClosePopup();
                  if(Tooltip.Exists()) {
                     Tooltip.Get().OpenTooltip("WeChatAlreadyLinked");
                  }
               } else {
                  if(!this.gameObject.activeSelf) {
                     this.gameObject.SetActive(true);
                  }

                  this.DisplayConflict(checkLinkResponse.accountConflicts.username, checkLinkResponse.accountConflicts.level, checkLinkResponse.accountConflicts.userID, false);
               }
            } else {
               if(!this.gameObject.activeSelf) {
                  this.gameObject.SetActive(true);
               }

               this.DisplayBind(false);
            }
         } else {
            this.m_LoadingText.SetActive(false);
            this.m_WeChatLoginButton.enabled = true;
            UIDesaturater.SetDesaturated(this.m_WeChatLoginButton.gameObject, false);
         }

      });
   }

   private void OnGetWeChatUserInfoFailed(String message) {
      CMPLoginUtils.OnGetUserInfoSuccess -= new Action<String>(this.OnGetWeChatUserInfoSuccessful);
      CMPLoginUtils.OnGetUserInfoFail -= new Action<String>(this.OnGetWeChatUserInfoFailed);
      PopupManager.Instance().NewOkayPopup("WeChat Login failed", "WeChat get user info failed with message: " + message);
   }

   /// <summary>
   /// Links the stored union ID under the "we" type. The popup closes only on a non-null,
   /// successful response.
   /// </summary>
   public void ButtonBindWeChat() {
      ServerManager.Instance.SendMSG_LinkAccount("we", this.weChatIDFromJson, (loginResponse) => {
         if(loginResponse != null && loginResponse.success) {
            this.ButtonClosePopup();
         }

      });
   }
}
