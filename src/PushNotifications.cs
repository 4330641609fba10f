/*
 * Asks the server to schedule a rich push notification at most once per period for each
 * notification type, keeping each type's expiry in PlayerPrefs, and to cancel scheduled ones by
 * id.
 */
using UnityEngine;
using System;
using Core;

public partial class PushNotifications : MonoBehaviour
{
	/////////////////////////////////////////////
	// Methods

	public void Init( bool showLogs )
	{
		m_ShowLogs = showLogs;
	}

	public void ScheduleNotification( NotificationType notificationType, string message, string image, int periodSeconds ) 
	{
		// If the notification is expired in the saved settings, set the new expiry date in settings
		// and ask the server to schedule a push message.
		long lastTime = Convert.ToInt64 (PlayerPrefs.GetString (PREF_KEY_BASE + notificationType.ToString(), "0"));
		// The stored value is DateTime ticks; the "0" default means nothing was ever scheduled.
		DateTime setTime = new DateTime (lastTime);
		if( lastTime == 0 || setTime < DateTime.Now )
		{
			// The expiry is now plus periodSeconds; for example, 3600 sets it one hour ahead.
			PlayerPrefs.SetString( PREF_KEY_BASE + notificationType.ToString(), DateTime.Now.AddSeconds(periodSeconds).Ticks.ToString() );

			ServerManager.Instance.SendMSG_scheduleRichIOSNotification( notificationType.ToString(), periodSeconds, message, image, (obj)=>
				{
				});
		}

	}

	public void CancelNotitfication( string scheduledNotificationID ) 
	{	
		// An empty id sends nothing; logging depends on the flag set by Init.
		if( Str.IsEmpty(scheduledNotificationID) ) return;
		
		if( m_ShowLogs ) {
			Debug.Log( 	Str.Build( 
			           	"PushNotificationManager.CancelNotification: Canceling notification with id \"", 
			           	scheduledNotificationID,
			           	"\"." 
			           	));
		}

		ServerManager.Instance.SendMSG_cancelRichIOSNotification( scheduledNotificationID );
	}
}
