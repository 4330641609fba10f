using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of SideQuestListItem that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class SideQuestListItem
{
	private Dictionary<string,int> affinityCounter = new Dictionary<string,int>();

	[SerializeField]
	private Button button;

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

	private Dictionary<string,int> unitCounter = new Dictionary<string,int>();
}
