/*
 * Developer menu that drives CMPLoginUtils for one platform type: each button starts a login,
 * logout, user-info, friends, token or social-link call, and results arriving through
 * CMPLoginUtils' static events are logged and written to the message text. Those handlers are
 * attached in OnEnable and removed in OnDisable, so only an enabled menu reacts. Update refreshes
 * the logged-in label about once per unscaled second. Social linking chains user info, a
 * linked-account check on the server, then either a link or a conflict report.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class menu_DevWeChat : GameMenu
{
    /// <summary>
    /// Every CMPLoginUtils call here passes this one platform type.
    /// </summary>
    private const int PLATFORM_TYPE = 1001;

    [SerializeField]
    private Button m_LoginButton;

    [SerializeField]
    private Button m_LogoutButton;

    [SerializeField]
    private Button m_GetUserInfoButton;

    [SerializeField]
    private Button m_GetMyFriendsButton;

    [SerializeField]
    private Button m_GetTokenButton;

    [SerializeField]
    private Button m_SocialLinkButton;

    [SerializeField]
    private Text m_MessageText;

    [SerializeField]
    private Text m_IsLoggedInText;

    private float m_Timer;

    private bool m_SocialLinking;

    private int m_ConflictedID; // USER_ID of the user that's conflicting with this WeChat account

    #region Unity lifecycle
    private void Awake()
    {
        m_LoginButton.onClick.AddListener(OnLoginButtonClicked);
        m_LogoutButton.onClick.AddListener(OnLogoutButtonClicked);
        m_GetUserInfoButton.onClick.AddListener(OnGetUserInfoButtonClicked);
        m_GetMyFriendsButton.onClick.AddListener(OnGetMyFriendsButtonClicked);
        m_GetTokenButton.onClick.AddListener(OnGetTokenButtonClicked);
        m_SocialLinkButton.onClick.AddListener(OnSocialLinkButtonClicked);

        // Indicates we want to refresh the logged in text right away
        m_Timer = 1f;

        Update();
    }

    override protected void Update()
    {
        base.Update();

        // Clamping caps the timer at 1, so leftover time is dropped: 0.4 plus a 0.7 frame gives 1,
        // one refresh, and a restart from 0 rather than 0.1.
        m_Timer = Mathf.Clamp01(m_Timer + Time.unscaledDeltaTime);
        if (m_Timer < 1f)
        {
            return;
        }
        m_Timer = 0f;

        m_IsLoggedInText.text = string.Format("Logged in: {0}", CMPLoginUtils.Instance.HasLogin(PLATFORM_TYPE));
    }

    override protected void OnEnable()
    {
        base.OnEnable();

        // The events are static, so each += here must be matched by a -= in OnDisable, or a
        // disabled menu would keep handling results.
        CMPLoginUtils.OnLoginSuccess += OnLoginSuccess;
        CMPLoginUtils.OnLoginFail += OnLoginFail;
        CMPLoginUtils.OnGetUserInfoSuccess += OnGetUserInfoSuccess;
        CMPLoginUtils.OnGetUserInfoFail += OnGetUserInfoFail;
        CMPLoginUtils.OnGetMyFriendsSuccess += OnGetMyFriendsSuccess;
        CMPLoginUtils.OnGetMyFriendsFail += OnGetMyFriendsFail;
    }

    override protected void OnDisable()
    {
        base.OnDisable();

        CMPLoginUtils.OnLoginSuccess -= OnLoginSuccess;
        CMPLoginUtils.OnLoginFail -= OnLoginFail;
        CMPLoginUtils.OnGetUserInfoSuccess -= OnGetUserInfoSuccess;
        CMPLoginUtils.OnGetUserInfoFail -= OnGetUserInfoFail;
        CMPLoginUtils.OnGetMyFriendsSuccess -= OnGetMyFriendsSuccess;
        CMPLoginUtils.OnGetMyFriendsFail -= OnGetMyFriendsFail;
    }
    #endregion

    private void OnLoginButtonClicked()
    {
        Debug.Log("Trying to login");
        // The outcome arrives later through OnLoginSuccess or OnLoginFail.
        CMPLoginUtils.Instance.Login(PLATFORM_TYPE);
    }

    private void OnLogoutButtonClicked()
    {
        Debug.Log("Trying to logout");
        CMPLoginUtils.Instance.Logout(PLATFORM_TYPE);
    }

    private void OnGetUserInfoButtonClicked()
    {
        Debug.Log("Trying to get user info");
        CMPLoginUtils.Instance.GetUserInfo(PLATFORM_TYPE);
    }

    void OnGetMyFriendsButtonClicked()
    {
        Debug.Log("Trying to get my friends");
        CMPLoginUtils.Instance.GetMyFriends(PLATFORM_TYPE);
    }

    private void OnGetTokenButtonClicked()
    {
        Debug.Log("Trying to get token");
        // GetToken returns its value directly, so the token is shown without waiting for an event.
        string token = CMPLoginUtils.Instance.GetToken(PLATFORM_TYPE);
        Debug.Log("Received token");

        m_MessageText.text = token;
    }

    private void OnSocialLinkButtonClicked()
    {
        Debug.Log("Social linking");
        // Linking needs an active login; otherwise nothing is requested and the flag stays false.
        if (!CMPLoginUtils.Instance.HasLogin(PLATFORM_TYPE))
        {
            string message = "Not logged in, can't social link";
            Debug.Log(message);
            m_MessageText.text = message;
            return;
        }
        
        // Marks the next user-info result as the start of a link rather than a plain info request.
        m_SocialLinking = true;
        CMPLoginUtils.Instance.GetUserInfo(PLATFORM_TYPE);
    }

    /// <summary>
    /// Login results only update the message; the logged-in label catches up on the next timed
    /// refresh.
    /// </summary>
    private void OnLoginSuccess(string result)
    {
        Debug.LogFormat("Login success: {0}", result);
        m_MessageText.text = result;
    }

    private void OnLoginFail(string error)
    {
        Debug.LogFormat("Login fail: {0}", error);
        m_MessageText.text = error;
    }

    void OnGetUserInfoSuccess(string userInfoJson)
    {
        Debug.LogFormat("Get user info success: {0}", userInfoJson);
        m_MessageText.text = userInfoJson; 

        // The flag is cleared once consumed, so only the requested user-info result starts a link check.
        if (m_SocialLinking)
        {
            m_SocialLinking = false;
            // The payload must hold platformContent.id; that id, read as a string, is sent with
            // the "we" argument for both the check and the link.
            JToken json = JToken.Parse(userInfoJson);
            JToken platformContent = json["platformContent"];
            string id = platformContent["id"].ToObject<string>();
            Debug.LogFormat("Received user id: {0}", id);

            // Check if the WeChat account is already linked to another user
            ServerManager.Instance.SendMSG_checkLinkedAccounts("we", id, checkResponse =>
            {
                // A null or unsuccessful reply stops the chain before any link is attempted.
                if (checkResponse == null || !checkResponse.success)
                {
                    string message = "Received bad response while checking linked accounts";
                    Debug.LogError(message);
                    m_MessageText.text = message;
                    return;
                }

                // A null accountConflicts is taken as no conflict, and the account is linked; a
                // failed link reply is only reported.
                if (checkResponse.accountConflicts == null)
                {
                    // No conflicts - Link WeChat account
                    Debug.Log("No account conflict, linking now...");
                    ServerManager.Instance.SendMSG_LinkAccount("we", id, linkResponse =>
                    {
                        if (linkResponse == null || !linkResponse.success)
                        {
                            string message = "Received bad response while linking account";
                            Debug.Log(message);
                            m_MessageText.text = message;
                            return;
                        }

                        Debug.Log("Successfully linked account");
                        m_MessageText.text = "Successfully linked account";
                    });
                }
                else
                {
                    Debug.Log("Found account conflict");
                    m_ConflictedID = checkResponse.accountConflicts.userID;
                    
                    // A conflict with the current user's own ID means the link already exists, so
                    // only a message is shown; any other ID reports that user's name and level and
                    // links nothing.
                    if (m_ConflictedID == BlitzHelper.currentUser.ID)
                    {
                        string message = string.Format("WeChat account already linked: {0}", m_ConflictedID);
                        Debug.Log(message);
                        m_MessageText.text = message;
                    }
                    else
                    {
                        string message = string.Format("Account conflict found. User ID: {0}, username: {1}, user level: {2}",
                            m_ConflictedID,
                            checkResponse.accountConflicts.username,
                            checkResponse.accountConflicts.level);
                        Debug.Log(message);
                        m_MessageText.text = message;
                    }

                }
            });
        }
    }

    private void OnGetUserInfoFail(string error)
    {
        Debug.LogFormat("Get user info fail: {0}", error);
        // Clearing the flag here stops a later, unrelated user-info success from starting a link.
        m_SocialLinking = false;
        m_MessageText.text = error;
    }

    void OnGetMyFriendsSuccess(string result)
    {
        Debug.LogFormat("Get my friends success: {0}", result);
        m_MessageText.text = result;
    }

    void OnGetMyFriendsFail(string error)
    {
        Debug.LogFormat("Get my friends fail: {0}", error);
        m_MessageText.text = error;
    }
}
