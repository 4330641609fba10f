using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of SideQuestListItem that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class SideQuestListItem
{
	private Dictionary<string,int> affinityCounter = NewAffinityCounter();

	[SerializeField]
	public Button button;

	public System.Action<ServerObjects.UserSideQuest> buttonClickCb;

	public TooltipButton buttonGO;

	[SerializeField]
	private Image buttonImage;

	[SerializeField]
	private SpriteSwapper chestImage;

	public DB.SideQuestDB.SideQuest currentSideQuest;

	private ServerObjects.UserSideQuest currentUserQuest;

	private string difficulty;

	[SerializeField]
	private SpriteSwapper difficultyBanner;

	[SerializeField]
	private Text difficultyText;

	private bool greyButton;

	[SerializeField]
	private TooltipButton infoButton;

	[SerializeField]
	private Text questDescription;

	[SerializeField]
	private Text questName;

	public int sideQuestID;

	[SerializeField]
	private MapHeroPanel[] slotData;

	[SerializeField]
	private Text timeLeft;

	private Dictionary<string,int> unitCounter = NewAffinityCounter();

	// A count for each hero affinity, every one starting at zero.
	private static Dictionary<string, int> NewAffinityCounter()
	{
		Dictionary<string, int> counter = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		foreach (string affinity in GSCharacter.affinities)
		{
			counter[affinity] = 0;
		}

		return counter;
	}
}
