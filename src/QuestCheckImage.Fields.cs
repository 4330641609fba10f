using UnityEngine;

// The notification mark and whether new quests were found.
public partial class QuestCheckImage
{
	public GameObject imgNotification;

	private bool newQuestsFound;
}
