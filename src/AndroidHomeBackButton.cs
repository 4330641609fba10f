/*
 * Turns a release of Escape (the Android back button) into a yes/no popup, and when the player
 * confirms, moves the app to the background instead of quitting. Update opens the popup on the
 * loading screen only when no popup is active, and elsewhere only when the back-button stack is
 * empty.
 */
using UnityEngine;

public partial class AndroidHomeBackButton : MonoBehaviour
{
    private void ConfirmSendToBackground( bool confirmed )
    {
        if ( !confirmed )
        {
            return;
        }

        PriviFenSDKUtils.Instance.OnApplicationQuit();
        Debug.Log( "AndroidHomeBackButton.SendToBackground: Android home button press." );
        AndroidJavaClass unityPlayerClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
        AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>( "currentActivity" );
        // Passing true lets any activity in the task move the task back, and the app keeps
        // running.
        activity.Call<bool>( "moveTaskToBack", true );
    }

	private void Update ()
    {
        if ( Input.GetKeyUp( KeyCode.Escape ) )
        {
            if ( ( m_OnLoadingScreen && !PopupManager.Instance().IsPopupActive() ) ||
                 ( !m_OnLoadingScreen && AndroidBackButton.IsStackEmpty() ) )
            {
                PopupManager.Instance().NewYesNoPopup( I2.Loc.ScriptLocalization.TXT_SCRIPTS_LeavingPopup_LeavingSoSoon, 
                                                       I2.Loc.ScriptLocalization.TXT_SCRIPTS_LeavingPopup_MinimizeTheGame, 
                                                       ConfirmSendToBackground );
            }
        }
	}
}
