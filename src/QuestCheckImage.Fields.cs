using UnityEngine;
using UnityEngine.UI;

// QuestCheckImage's fields (the methods are in QuestCheckImage.cs).
public partial class QuestCheckImage
{
	// The badge shown while there are new quests or rewards to collect.
	[SerializeField]
	private Image imgNotification;
	private bool newQuestsFound;
}
