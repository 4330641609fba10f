using UnityEngine;

// NotificationManager's settings: the colour of its local notifications (that of the other local
// notifications, ColorConstants.androidNotificationColor) and whether it logs.
public partial class NotificationManager
{
	private static string NOTIFICATION_COLOR
	{
		get
		{
			Color color = ColorConstants.androidNotificationColor;
			return string.Format("#{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(color.r * 255f), Mathf.RoundToInt(color.g * 255f), Mathf.RoundToInt(color.b * 255f));
		}
	}

	private bool m_ShowLogs;
}
