/*
 * Static notification templates grouped by RichIOSNotificationType, with each type's templates
 * kept sorted by their index field so a subtype index can pick one. PostRuntimeFill runs per
 * record: it maps the type string to the enum by name, inserts the record into its type's list and
 * localizes the display text. ByTypeAndSubtypeIndex reads those lists, and OnClearStaticCache
 * empties them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class GSRichIOSNotification : GSStaticData<GSRichIOSNotification>
{
	public string type = Core.Str.EMPTY;
	public int index;
	public int delaySeconds;
	public string displayText = Core.Str.EMPTY;
	public string localizedDisplayText = Core.Str.EMPTY;
	public string image = Core.Str.EMPTY;
	public bool cancelOnLogin;

	private static Dictionary<RichIOSNotificationType, List<GSRichIOSNotification>> staticNotificationsByType = new Dictionary<RichIOSNotificationType, List<GSRichIOSNotification>>();
	private static string[] notificationTypeNames = null;
	public static GSRichIOSNotification ByTypeAndSubtypeIndex(RichIOSNotificationType notificationType, int notificationSubtypeIndex)
	{
		if (!GSRichIOSNotification.staticNotificationsByType.ContainsKey(notificationType))
		{
			Debug.LogError("GSRichIOSNotification.ScheduleNotification: Notification of type " + notificationType.ToString() + " is not recognized.");
			return null;
		}
		// An out-of-range subtype falls back to the first template; asking for index 5 of a type
		// with three templates returns element 0.
		if (notificationSubtypeIndex < 0 || notificationSubtypeIndex >= GSRichIOSNotification.staticNotificationsByType[notificationType].Count)
		{
			notificationSubtypeIndex = 0;
		}
		GSRichIOSNotification gSRichIOSNotification = GSRichIOSNotification.staticNotificationsByType[notificationType][notificationSubtypeIndex];
		// Position and index field agree only when a type's indices run 0, 1, 2 with no gaps or
		// repeats. On a mismatch the error is logged, but the template at that position is still
		// returned.
		if (notificationSubtypeIndex != gSRichIOSNotification.index)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"GSRichIOSNotification.ByTypeAndIndex: Notification with id ",
				gSRichIOSNotification.id,
				" and index ",
				gSRichIOSNotification.index,
				" is out of place at index ",
				notificationSubtypeIndex,
				"."
			}));
		}
		return gSRichIOSNotification;
	}
	public override void PostRuntimeFill()
	{
		if (GSRichIOSNotification.notificationTypeNames == null)
		{
			GSRichIOSNotification.notificationTypeNames = Enum.GetNames(typeof(RichIOSNotificationType));
		}
		RichIOSNotificationType richIOSNotificationType = RichIOSNotificationType.None;
		for (int i = 0; i < GSRichIOSNotification.notificationTypeNames.Length; i++)
		{
			if (Core.Str.Equals(this.type, GSRichIOSNotification.notificationTypeNames[i]))
			{
				// The enum value is taken from the name's position in Enum.GetNames, which equals
				// the value only while the members are numbered 0, 1, 2 in order.
				richIOSNotificationType = (RichIOSNotificationType)i;
				break;
			}
		}
		// Types starting with an underscore stay None without an error. Other unknown types are
		// logged and are also filed under None.
		if (richIOSNotificationType == RichIOSNotificationType.None && !Core.Str.StartsWith(this.type, "_"))
		{
			Debug.LogError("GSRichIOSNotification.PostRuntimeFill: Notification with id " + this.id + " has the unrecognized type " + this.type + ".");
		}
		if (!GSRichIOSNotification.staticNotificationsByType.ContainsKey(richIOSNotificationType))
		{
			GSRichIOSNotification.staticNotificationsByType.Add(richIOSNotificationType, new List<GSRichIOSNotification>());
		}
		// The Contains check keeps a repeated fill from adding a record twice. Each record is
		// inserted before the first entry with a larger index, so records with equal indices keep
		// their arrival order; indices arriving as 0, 2, 1 end up as 0, 1, 2.
		if (!GSRichIOSNotification.staticNotificationsByType[richIOSNotificationType].Contains(this))
		{
			int insertIndex = -1;
			for (int j = 0; j < GSRichIOSNotification.staticNotificationsByType[richIOSNotificationType].Count; j++)
			{
				if (this.index < GSRichIOSNotification.staticNotificationsByType[richIOSNotificationType][j].index)
				{
					insertIndex = j;
					break;
				}
			}
			if (insertIndex >= 0)
			{
				GSRichIOSNotification.staticNotificationsByType[richIOSNotificationType].Insert(insertIndex, this);
			}
			else
			{
				GSRichIOSNotification.staticNotificationsByType[richIOSNotificationType].Add(this);
			}
		}
		this.localizedDisplayText = LocUtil.Localize(this.displayText);
	}

	protected override void OnClearStaticCache()
	{
		GSRichIOSNotification.staticNotificationsByType.Clear();
	}
}
