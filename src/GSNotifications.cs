using System;
using Newtonsoft.Json;

public enum NotificationFormat
{
	Local = 0,
	Push,
}

[Serializable]
public class GSNotifications : GSStaticData<GSNotifications>
{
	public string type;
	public int subtypeIndex;
	public int index;
	public NotificationFormat format;
	public int priority;
	public int badges;
	public int cooldown;
	public int delaySeconds;
	public string image;
	public string headerText;
	public string displayText;

	[JsonIgnore]
	public string localizedHeaderText
	{
		get { return LocUtil.Localize(headerText); }
	}

	[JsonIgnore]
	public string localizedDisplayText
	{
		get { return LocUtil.Localize(displayText); }
	}

	public static GSNotificationType GetTypeByString(string typeName)
	{
		GSNotificationType notificationType;
		return Enum.TryParse(typeName, true, out notificationType) ? notificationType : GSNotificationType.Invalid;
	}

	public static GSNotifications ByTypeAndSubtypeIndex(GSNotificationType notificationType, int subtypeIndex)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSNotifications notification in data.Values)
		{
			if (GetTypeByString(notification.type) == notificationType && notification.subtypeIndex == subtypeIndex)
			{
				return notification;
			}
		}

		return null;
	}
}
