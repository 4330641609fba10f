/*
 * Developer menu for exercising CMPLoginUtils with this menu's PLATFORM_TYPE. Each button starts a
 * login utility call, and results come back through static events that the menu subscribes to only
 * while enabled; each message is echoed into m_MessageText. A timer refreshes the logged-in label
 * once a second. Social linking chains calls: the button asks for user info with m_SocialLinking
 * set, and the success handler reads the platform id from the returned JSON. It then asks the
 * server about linked accounts and links the account when no conflict comes back.
 */
using System;
using DB;
using ServerObjects;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class menu_DevWeChat : GameMenu
{
	private void Awake()
	{
		m_LoginButton.onClick.AddListener(new UnityAction(this.OnLoginButtonClicked));
		m_LogoutButton.onClick.AddListener(new UnityAction(this.OnLogoutButtonClicked));
		m_GetUserInfoButton.onClick.AddListener(new UnityAction(this.OnGetUserInfoButtonClicked));
		m_GetMyFriendsButton.onClick.AddListener(new UnityAction(this.OnGetMyFriendsButtonClicked));
		m_GetTokenButton.onClick.AddListener(new UnityAction(this.OnGetTokenButtonClicked));
		m_SocialLinkButton.onClick.AddListener(new UnityAction(this.OnSocialLinkButtonClicked));
		// Starting the timer at 1 makes this Update call fill the logged-in label at once, instead
		// of after the first second.
		this.m_Timer = 1f;
		this.Update();
	}

	protected override void Update()
	{
		base.Update();
		// Clamp01 caps the timer at 1, so the label refreshes once a full second of unscaled time
		// has built up, about every 60 frames at 60 fps. Any time left over is dropped.
		this.m_Timer = UnityEngine.Mathf.Clamp01(this.m_Timer + UnityEngine.Time.unscaledDeltaTime);
		if (this.m_Timer < 1f)
		{
			return;
		}
		this.m_Timer = 0f;
		this.m_IsLoggedInText.text = string.Format("Logged in: {0}", CMPLoginUtils.Instance.HasLogin(this.PLATFORM_TYPE));
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		CMPLoginUtils.OnLoginSuccess += new Action<string>(this.OnLoginSuccess);
		CMPLoginUtils.OnLoginFail += new Action<string>(this.OnLoginFail);
		CMPLoginUtils.OnGetUserInfoSuccess += new Action<string>(this.OnGetUserInfoSuccess);
		CMPLoginUtils.OnGetUserInfoFail += new Action<string>(this.OnGetUserInfoFail);
		CMPLoginUtils.OnGetMyFriendsSuccess += new Action<string>(this.OnGetMyFriendsSuccess);
		CMPLoginUtils.OnGetMyFriendsFail += new Action<string>(this.OnGetMyFriendsFail);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// A new delegate of the same method and target compares equal, so these removals undo the
		// OnEnable subscriptions and a disabled menu stops receiving login results.
		CMPLoginUtils.OnLoginSuccess -= new Action<string>(this.OnLoginSuccess);
		CMPLoginUtils.OnLoginFail -= new Action<string>(this.OnLoginFail);
		CMPLoginUtils.OnGetUserInfoSuccess -= new Action<string>(this.OnGetUserInfoSuccess);
		CMPLoginUtils.OnGetUserInfoFail -= new Action<string>(this.OnGetUserInfoFail);
		CMPLoginUtils.OnGetMyFriendsSuccess -= new Action<string>(this.OnGetMyFriendsSuccess);
		CMPLoginUtils.OnGetMyFriendsFail -= new Action<string>(this.OnGetMyFriendsFail);
	}

	private void OnLoginButtonClicked()
	{
		Debug.Log("Trying to login");
		CMPLoginUtils.Instance.Login(this.PLATFORM_TYPE);
	}

	private void OnLogoutButtonClicked()
	{
		Debug.Log("Trying to logout");
		CMPLoginUtils.Instance.Logout(this.PLATFORM_TYPE);
	}

	private void OnGetUserInfoButtonClicked()
	{
		Debug.Log("Trying to get user info");
		CMPLoginUtils.Instance.GetUserInfo(this.PLATFORM_TYPE);
	}

	private void OnGetMyFriendsButtonClicked()
	{
		Debug.Log("Trying to get my friends");
		CMPLoginUtils.Instance.GetMyFriends(this.PLATFORM_TYPE);
	}

	private void OnGetTokenButtonClicked()
	{
		Debug.Log("Trying to get token");
		// GetToken returns its result directly, so the token is shown without waiting on an event.
		string token = CMPLoginUtils.Instance.GetToken(this.PLATFORM_TYPE);
		Debug.Log("Received token");
		this.m_MessageText.text = token;
	}

	private void OnSocialLinkButtonClicked()
	{
		Debug.Log("Social linking");
		if (!CMPLoginUtils.Instance.HasLogin(this.PLATFORM_TYPE))
		{
			string text = "Not logged in, can't social link";
			Debug.Log(text);
			this.m_MessageText.text = text;
			return;
		}
		// The flag marks the coming user-info result as part of linking; OnGetUserInfoSuccess and
		// OnGetUserInfoFail both clear it.
		this.m_SocialLinking = true;
		CMPLoginUtils.Instance.GetUserInfo(this.PLATFORM_TYPE);
	}

	private void OnLoginSuccess(string message)
	{
		Debug.LogFormat("Login success: {0}", new object[]
		{
			message
		});
		this.m_MessageText.text = message;
	}

	private void OnLoginFail(string message)
	{
		Debug.LogFormat("Login fail: {0}", new object[]
		{
			message
		});
		this.m_MessageText.text = message;
	}

	private void OnGetUserInfoSuccess(string message)
	{
		Debug.LogFormat("Get user info success: {0}", new object[]
		{
			message
		});
		this.m_MessageText.text = message;
		if (!this.m_SocialLinking)
		{
			return;
		}
		// Clearing the flag first means a later plain user-info request will not start another
		// link.
		this.m_SocialLinking = false;
		// Expects the message to be JSON with platformContent.id; any other shape makes these
		// lookups throw before any server call.
		Newtonsoft.Json.Linq.JToken userInfo = Newtonsoft.Json.Linq.JToken.Parse(message);
		Newtonsoft.Json.Linq.JToken platformContent = userInfo["platformContent"];
		string id = platformContent["id"].ToObject<string>();
		Debug.LogFormat("Received user id: {0}", new object[]
		{
			id
		});
		// Both server calls use the same provider code and id, so the link targets the account
		// that was just checked.
		ServerManager.Instance.SendMSG_checkLinkedAccounts("we", id, delegate(ServerObj_Response checkResponse)
		{
			if (checkResponse == null || !checkResponse.success)
			{
				string text = "Received bad response while checking linked accounts";
				Debug.LogError(text);
				this.m_MessageText.text = text;
				return;
			}
			// A null accountConflicts means no other user holds this id, so linking goes ahead and
			// its own response decides the final message.
			if (checkResponse.accountConflicts == null)
			{
				Debug.Log("No account conflict, linking now...");
				ServerManager.Instance.SendMSG_LinkAccount("we", id, delegate(ServerObj_Response linkResponse)
				{
					if (linkResponse == null || !linkResponse.success)
					{
						string linkFailText = "Received bad response while linking account";
						Debug.Log(linkFailText);
						this.m_MessageText.text = linkFailText;
						return;
					}
					Debug.Log("Successfully linked account");
					this.m_MessageText.text = "Successfully linked account";
				});
				return;
			}
			Debug.Log("Found account conflict");
			// m_ConflictedID holds the user ID saved by an earlier conflict response. When it
			// matches the current user, the account is reported as already linked.
			if (this.m_ConflictedID == BlitzHelper.currentUser.ID)
			{
				string alreadyLinkedText = string.Format("WeChat account already linked: {0}", this.m_ConflictedID);
				Debug.Log(alreadyLinkedText);
				this.m_MessageText.text = alreadyLinkedText;
				return;
			}
			// Saves the conflicting user's ID for the comparison above on the next conflict
			// response.
			this.m_ConflictedID = checkResponse.accountConflicts.userID;
			string conflictText = string.Format("Account conflict found. User ID: {0}, username: {1}, user level: {2}", this.m_ConflictedID, checkResponse.accountConflicts.username, checkResponse.accountConflicts.level);
		});
	}

	private void OnGetUserInfoFail(string message)
	{
		Debug.LogFormat("Get user info fail: {0}", new object[]
		{
			message
		});
		this.m_SocialLinking = false;
		this.m_MessageText.text = message;
	}

	private void OnGetMyFriendsSuccess(string message)
	{
		Debug.LogFormat("Get my friends success: {0}", new object[]
		{
			message
		});
		this.m_MessageText.text = message;
	}

	private void OnGetMyFriendsFail(string message)
	{
		Debug.LogFormat("Get my friends fail: {0}", new object[]
		{
			message
		});
		this.m_MessageText.text = message;
	}
}
