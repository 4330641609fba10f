// PushNotifications' settings: the key base of the prefs that hold each type's cooldown end, and
// whether it logs.
public partial class PushNotifications
{
	private static readonly string PREF_KEY_BASE = "PushNotification_";

	private bool m_ShowLogs;
}
