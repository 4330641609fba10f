/*
 * Opens Helpshift support conversations and FAQs through an implementation object.
 * ShowConversation and ShowFAQs call Initialize first when no implementation exists. The runtime
 * implementation installs the SDK and logs in the current user. It then starts a task that waits
 * for CMPLoginUtils and, if a WeChat login exists, fetches a union ID for the metadata. Until that
 * ID arrives, the metadata reports NA.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Helpshift;

public partial class HelpshiftManager : Singleton<HelpshiftManager>
{
	public HelpshiftManager()
	{
	}

	/// <summary>
	/// Each call creates a new RuntimeImplementation and replaces the previous one.
	/// </summary>
	public void Initialize()
	{
		Debug.Log("Init Helpshift");
		m_SDK = new RuntimeImplementation();
		Debug.Log("[HelpshiftManager] initializing Helpshift.");
		if (m_SDK != null)
		{
			m_SDK.Initialize();
			Debug.Log("[HelpshiftManager] Helpshift initialized");
		}
		else
		{
			Debug.LogError("[HelpshiftManager] failed to get the Helpshift Implementation.");
		}
	}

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

	/// <summary>
	/// Only logs each call, with no SDK behind it.
	/// </summary>
	private class EditorImplementation : HelpshiftManager.HelpshiftImplementation
	{
		public EditorImplementation() : base()
		{
		}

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

	private abstract class HelpshiftImplementation
	{
		protected HelpshiftImplementation()
		{
		}

		public abstract void Initialize();

		public abstract void ShowConversation();

		public abstract void ShowFAQs();
	}

	private partial class RuntimeImplementation : HelpshiftManager.HelpshiftImplementation
	{
		public RuntimeImplementation() : base()
		{
		}

		public override void Initialize()
		{
			Debug.Log("RuntimeImplementation.Initialize()");
			// When no SDK instance is available, the login and the WeChat lookup are skipped.
			m_SDK = HelpshiftSdk.getInstance();
			if (m_SDK == null)
			{
				Debug.Log("[Helpshift] failed to get instance of HelpshiftSdk.");
				return;
			}
			m_SDK.install();
			string userId = BlitzHelper.currentUser.ID.ToString();
			string userName = BlitzHelper.currentUser.GetUsername();
			// The builder receives the user ID as a string and an empty string, then the display
			// name.
			m_User = new HelpshiftUser.Builder(userId, string.Empty).setName(userName).build();
			m_SDK.login(m_User);
			// Holds NA until OnGetWeChatUserInfoSuccess replaces it.
			m_WeChatID = NA;
			Core.TaskManager.Instance.CreateTask(WaitForLoginUtils()).Start();
		}

		private IEnumerator WaitForLoginUtils()
		{
			Debug.LogFormat("Wait for CMPLoginUtils: {0}", new object[] { Time.realtimeSinceStartup });
			// Polls every frame until CMPLoginUtils exists, with no timeout.
			yield return new WaitWhile(delegate()
			{
				return CMPLoginUtils.Instance == null;
			});
			Debug.LogFormat("CMPLoginUtils available: {0}", new object[] { Time.realtimeSinceStartup });
			Debug.LogFormat("Helpshift is logged in to WeChat: {0}", new object[] { CMPLoginUtils.Instance.HasLogin(WE_CHAT_PLATFORM_ID) });
			if (CMPLoginUtils.Instance.HasLogin(WE_CHAT_PLATFORM_ID))
			{
				Debug.Log("Getting user info");
				// The handler subscribes before the request is made so the success event cannot be
				// missed. It unsubscribes itself on its first call.
				CMPLoginUtils.OnGetUserInfoSuccess += OnGetWeChatUserInfoSuccess;
				CMPLoginUtils.Instance.GetUserInfo(WE_CHAT_PLATFORM_ID);
			}
		}

		private void OnGetWeChatUserInfoSuccess(string message)
		{
			CMPLoginUtils.OnGetUserInfoSuccess -= OnGetWeChatUserInfoSuccess;
			JToken jToken = JToken.Parse(message);
			JToken platformContent = jToken["platformContent"];
			// The union ID is read from the platformContent object of the returned JSON.
			m_WeChatID = platformContent["unionid"].ToObject<string>();
		}

		public override void ShowConversation()
		{
			Debug.Log("RuntimeImplementation.ShowConversation()");
			m_SDK.showConversationWithMeta(GetUserMetaData());
		}

		public override void ShowFAQs()
		{
			Debug.Log("RuntimeImplementation.ShowFAQs()");
			m_SDK.showFAQs();
		}

		/// <summary>
		/// Builds the key-value pairs sent along with a conversation, from the current user's state
		/// and the draft dungeon floor.
		/// </summary>
		private Dictionary<string, object> GetUserMetaData()
		{
			int usdSpent;
			// If the key is absent, TryGetValue leaves usdSpent at 0, so the spend is reported as 0.
			BlitzHelper.currentUser.keys.TryGetValue(USD_SPENT_KEY, out usdSpent);
			Dictionary<string, object> metaData = new Dictionary<string, object>();
			metaData.Add("User Level", BlitzHelper.currentUser.GetLevel());
			metaData.Add("GPU", SystemInfo.graphicsDeviceName);
			metaData.Add("Total Spent USD", usdSpent);
			metaData.Add("Guild ID", BlitzHelper.currentUser.guildId);
			metaData.Add("Guild Rank", BlitzHelper.currentUser.GetGuildRank());
			metaData.Add("Trophies", BlitzHelper.currentUser.pvpTrophies);
			metaData.Add("Draft Dungeon Floor", DraftDungeonManager.Instance.GetFloorIndex());
			// Platform IDs are added only when the server property equals 1. Empty platform names
			// or IDs are reported as NA.
			if (GSProperties.ByIdAsInt("include platform ids in helpshift metadata") == 1)
			{
				string platformName = SocialManager.Instance.GetPlatformString();
				if (string.IsNullOrEmpty(platformName))
				{
					platformName = NA;
				}
				string platformId = SocialManager.Instance.PlatformID();
				if (string.IsNullOrEmpty(platformId))
				{
					platformId = NA;
				}
				metaData.Add("WeChat ID", m_WeChatID);
				metaData.Add("Social Platform", platformName);
				metaData.Add("Social Platform ID", platformId);
			}
			return metaData;
		}
	}
}
