/*
 * Offers to minimize the game when the Android back key, read as Escape, is released and nothing
 * else handles it. Confirming calls the SDK quit hook and sends the activity to the background
 * without ending the process.
 */
using I2.Loc;
using UnityEngine;

public partial class AndroidHomeBackButton : MonoBehaviour
{
	private void ConfirmSendToBackground(bool confirmed)
	{
		if (confirmed)
		{
			PriviFenSDKUtils.Instance.OnApplicationQuit();
			Debug.Log("AndroidHomeBackButton.SendToBackground: Android home button press.");
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			// Passing true lets the task move back even when this activity is not the task's root.
			@static.Call<bool>("moveTaskToBack", true);
		}
	}

	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape) && ((m_OnLoadingScreen && !PopupManager.Instance().IsPopupActive()) || (!m_OnLoadingScreen && AndroidBackButton.IsStackEmpty())))
		{
			PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_LeavingPopup_LeavingSoSoon, ScriptLocalization.TXT_SCRIPTS_LeavingPopup_MinimizeTheGame, ConfirmSendToBackground);
		}
	}
}
