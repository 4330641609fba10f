/*
 * Static data of local and push notifications. A row's type string is parsed in two ways, both
 * case-insensitive. GetAllOfType parses it into NotificationManager's NotificationType, and
 * ByTypeAndSubtypeIndex parses it into GSNotificationType, so one row may be reachable through
 * either enum.
 */
using System;
using System.Collections.Generic;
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

	// The row's type as NotificationManager names its reminders; null when it is none of them.
	[JsonIgnore]
	public NotificationType? notificationType
	{
		get
		{
			NotificationType result;
			// A null or unknown type string gives null.
			return Enum.TryParse(type, true, out result) ? result : null;
		}
	}

	/// <summary>
	/// The IDs of the rows of one NotificationManager type, in the data's order.
	/// </summary>
	public static List<string> GetAllOfType(NotificationType notificationType)
	{
		List<string> ids = new List<string>();
		if (data == null)
		{
			return ids;
		}

		foreach (GSNotifications notification in data.Values)
		{
			// Rows whose type does not parse give null and never match.
			if (notification.notificationType == notificationType)
			{
				ids.Add(notification.id);
			}
		}
		return ids;
	}

	public static GSNotificationType GetTypeByString(string typeName)
	{
		GSNotificationType notificationType;
		// Names that cannot be parsed, null included, map to Invalid.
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
			// The first row with this type and subtype index wins. Asking for Invalid matches rows
			// whose type string does not parse.
			if (GetTypeByString(notification.type) == notificationType && notification.subtypeIndex == subtypeIndex)
			{
				return notification;
			}
		}

		return null;
	}
}
