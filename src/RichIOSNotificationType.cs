// The type of a GSRichIOSNotification template. GSRichIOSNotification.PostRuntimeFill matches a
// template's type string against these names by position, so the values run 0, 1, 2 in this order;
// None (0) takes every template whose type is not listed. The listed types are those the
// notification templates are scheduled under (as in GSNotificationType).
public enum RichIOSNotificationType
{
	None,
	LeaveAppWithKeys,
	LeaveAppWithUnclaimedGoals,
}
