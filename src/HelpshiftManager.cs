/*
 * Wraps the Helpshift SDK behind a private abstract class, so the singleton calls one
 * implementation for setup, support conversations and FAQs. Initialize creates the runtime
 * variant, which installs the SDK, logs in the current user and starts a task. That task waits for
 * CMPLoginUtils and, if a WeChat login exists, fetches the WeChat union id. ShowConversation
 * attaches user metadata built at call time, which includes that id once it has arrived. Both Show
 * methods initialize first if no implementation exists yet.
 */
using Helpshift;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles initialization and interfacing with the Helpshift SDK.
/// </summary>
public class HelpshiftManager : Singleton<HelpshiftManager>
{
	HelpshiftImplementation m_SDK;

	abstract class HelpshiftImplementation
	{
		public abstract void Initialize();
		public abstract void ShowConversation();
		public abstract void ShowFAQs();
	}

	class EditorImplementation : HelpshiftImplementation
	{
		public override void Initialize()
		{
			Debug.Log("EditorImplementation.Initialize()");
		}

		public override void ShowConversation()
		{
			Debug.Log("EditorImplementation.ShowConversation()");
		}

		public override void ShowFAQs()
		{
			Debug.Log("EditorImplementation.ShowFAQs()");
		}
	}

	class RuntimeImplementation : HelpshiftImplementation
	{
		/// <summary>
		/// Written into metadata when the WeChat id or a platform value is not available.
		/// </summary>
		const string NA = "N/A";
		const int USD_SPENT_KEY = 27;
		/// <summary>
		/// Platform id passed to CMPLoginUtils for the WeChat login check and the user info
		/// request.
		/// </summary>
		const int WE_CHAT_PLATFORM_ID = 1001;

		HelpshiftSdk m_SDK;
		HelpshiftUser m_User;
		string m_WeChatID;

		public override void Initialize()
		{
			Debug.Log("RuntimeImplementation.Initialize()");

			m_SDK = HelpshiftSdk.getInstance();
			// With no SDK instance, this returns before install and login, and the WeChat task is
			// not started.
			if (m_SDK == null)
			{
				Debug.Log("[Helpshift] failed to get instance of HelpshiftSdk.");
				return;
			}
			m_SDK.install();

			string userID = BlitzHelper.currentUser.ID.ToString();
			string userName = BlitzHelper.currentUser.GetUsername();
			m_User = new HelpshiftUser.Builder(userID, string.Empty).setName(userName).build();
			m_SDK.login(m_User);

			//Adding WeChat ID only if on WeChat platform.
			m_WeChatID = NA;
			// Runs the wait as a task, so Initialize returns before the login helper exists.
			Core.TaskManager.Instance.CreateTask(WaitForLoginUtils()).Start();
		}

		IEnumerator WaitForLoginUtils()
		{
			Debug.LogFormat("Wait for CMPLoginUtils: {0}", Time.realtimeSinceStartup);
			// Checks each frame until CMPLoginUtils has an instance; there is no time limit.
			yield return new WaitWhile(() => CMPLoginUtils.Instance == null);

			Debug.LogFormat("CMPLoginUtils available: {0}", Time.realtimeSinceStartup);
			Debug.LogFormat("Helpshift is logged in to WeChat: {0}", CMPLoginUtils.Instance.HasLogin(WE_CHAT_PLATFORM_ID));

			if (CMPLoginUtils.Instance.HasLogin(WE_CHAT_PLATFORM_ID))
			{
				Debug.Log("Getting user info");
				// The handler is subscribed before the request is sent so the reply is not missed,
				// and it unsubscribes itself on the first success.
				CMPLoginUtils.OnGetUserInfoSuccess += OnGetWeChatUserInfoSuccess;
				CMPLoginUtils.Instance.GetUserInfo(WE_CHAT_PLATFORM_ID);
			}
		}

		void OnGetWeChatUserInfoSuccess(string message)
		{
			CMPLoginUtils.OnGetUserInfoSuccess -= OnGetWeChatUserInfoSuccess;

			JToken parsed = JToken.Parse(message);
			JToken platformContent = parsed["platformContent"];
			// Expects a JSON body with platformContent.unionid.
			m_WeChatID = platformContent["unionid"].ToObject<string>();
		}

		public override void ShowConversation()
		{
			Debug.Log("RuntimeImplementation.ShowConversation()");

			// Metadata is rebuilt on every call, so it reflects the user's current level, guild
			// and trophies.
			m_SDK.showConversationWithMeta(GetUserMetaData());
		}

		public override void ShowFAQs()
		{
			Debug.Log("RuntimeImplementation.ShowFAQs()");
			m_SDK.showFAQs();
		}

		Dictionary<string, object> GetUserMetaData()
		{
			int amountSpent;
			// If the key is absent, TryGetValue leaves amountSpent at 0.
			BlitzHelper.currentUser.keys.TryGetValue(USD_SPENT_KEY, out amountSpent);

			Dictionary<string, object> meta = new Dictionary<string, object>()
			{
				{ "User Level", BlitzHelper.currentUser.GetLevel() },
				{ "GPU", SystemInfo.graphicsDeviceName },
				{ "Total Spent USD", amountSpent },
				{ "Guild ID", BlitzHelper.currentUser.guildId },
				{ "Guild Rank", BlitzHelper.currentUser.GetGuildRank() },
				{ "Trophies", BlitzHelper.currentUser.pvpTrophies },
				{ "Draft Dungeon Floor", Singleton<DraftDungeonManager>.Instance.GetFloorIndex() }
			};

			//Adding WeChat ID only if on WeChat platform.
			if (GSProperties.ByIdAsInt("include platform ids in helpshift metadata") == 1)
			{
				string platformString = SocialManager.Instance.GetPlatformString();
				if (string.IsNullOrEmpty(platformString))
				{
					platformString = NA;
				}

				string platformID = SocialManager.Instance.PlatformID();
				if (string.IsNullOrEmpty(platformID))
				{
					platformID = NA;
				}

				// The WeChat ID is added whenever the property is on, even on other platforms,
				// where it stays NA.
				meta.Add("WeChat ID", m_WeChatID);
				meta.Add("Social Platform", platformString);
				meta.Add("Social Platform ID", platformID);
			}

			return meta;
		}
	}

	/// <summary>
	/// Each call creates a new implementation, logs the user in again and starts another wait task.
	/// </summary>
	public void Initialize()
	{
		Debug.Log("Init Helpshift");

		m_SDK = new RuntimeImplementation();
		Debug.Log("[HelpshiftManager] initializing Helpshift.", null);
		if (m_SDK != null)
		{
			m_SDK.Initialize();
			Debug.Log("[HelpshiftManager] Helpshift initialized", null);
		}
		else
		{
			Debug.LogError("[HelpshiftManager] failed to get the Helpshift Implementation.", null);
		}
	}

	/// <summary>
	/// Initializes on first use, so callers need not call Initialize beforehand.
	/// </summary>
	public void ShowConversation()
	{
		if (m_SDK == null)
		{
			Initialize();
		}
		if (m_SDK != null)
		{
			m_SDK.ShowConversation();
		}
	}

	public void ShowFAQs()
	{
		if (m_SDK == null)
		{
			Initialize();
		}
		if (m_SDK != null)
		{
			m_SDK.ShowFAQs();
		}
	}
}
