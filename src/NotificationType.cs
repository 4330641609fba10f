// The kinds of reminder that NotificationManager queues and PushNotifications schedules: the type of a
// GSNotifications row (GetAllOfType looks rows up by it) and, by name, the key of the cooldown pref
// and of the server's scheduled push message.
public enum NotificationType
{
	Inactive01,
	Inactive02,
	Inactive03,
	LeaveAppWithKeys,
	DailyRewardReady,
	BrawlOver,
}
