using UnityEngine;

// TrackingBadgeListController's fields (the methods are in TrackingBadgeListController.cs).
public partial class TrackingBadgeListController
{
	// The badges of the tracked events, quests and brawl are made from the prefab under the parent.
	[SerializeField]
	private GameObject m_TrackerBadgePrefab;
	[SerializeField]
	private Transform m_TrackingBadgeParent;

	// Set by SetReadyToTrack once the village is ready.
	private bool m_ReadyForTracking;
	// A brawl fetch is under way.
	private bool m_GettingBrawl;
}
