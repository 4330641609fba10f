using UnityEngine;

// A badge's scene references and state: the alert categories it counts, the types it ignores, the ID
// an ID-based badge is tied to (below 0 while none is), and the counts per type and category.
public partial class NotificationHandler
{
	[SerializeField] private AlertManager.AlertCategory[] m_AssociatedCategories = new AlertManager.AlertCategory[0];
	[SerializeField] private AlertManager.AlertType[] m_IgnoredTypes = new AlertManager.AlertType[0];
	[SerializeField] private bool m_IDBasedHandler;
	[SerializeField] private int m_AssociatedID = -1;
	[SerializeField] private GameObject m_NewNotification;
	[SerializeField] private GameObject m_ActionAvailableNotification;
	[SerializeField] private GameObject m_CustomNewNotification;
	[SerializeField] private GameObject m_CustomActionAvailableNotification;
	[SerializeField] private Vector2 m_NewNotificationOffset;

	private int[,] m_NotificationCounts;
}
