/// <summary>
/// Notification kinds named by GSNotifications type strings; Invalid when unparsed.
/// </summary>
public enum GSNotificationType
{
	Invalid = 0,
	LeaveAppWithKeys,
	LeaveAppWithUnclaimedGoals,
}
