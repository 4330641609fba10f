/*
 * Serialized private fields hold the frame's state panels, images, texts and hero slots. Public
 * fields expose the quest, the slot number, the buttons, and Action callbacks that other code
 * assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of SideQuestFrame that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class SideQuestFrame
{
	[SerializeField]
	private GameObject background;

	[SerializeField]
	private SpriteSwapper backgroundImage;

	/// <summary>
	/// Unity neither saves nor shows a plain Dictionary, so this holds only what runtime code puts
	/// into it.
	/// </summary>
	private Dictionary<string,string> backgrounds = new Dictionary<string,string>();

	public CanvasGroup canvasGroup;

	[SerializeField]
	private SpriteSwapper chestImage;

	private float cost;

	public ServerObjects.UserSideQuest currentUserSideQuest;

	private float duration;

	[SerializeField]
	private GameObject empty;

	public System.Action<ServerObjects.UserSideQuest> failButtonCb;

	[SerializeField]
	private GameObject failed;

	[SerializeField]
	private GameObject inProgress;

	[SerializeField]
	private Text levelUnlockText;

	[SerializeField]
	private GameObject locked;

	[SerializeField]
	private menu_SideQuests m_Controller;

	[SerializeField]
	private List<GameObject> m_EventBanners = new List<GameObject>();

	[SerializeField]
	private List<Text> m_EventTexts = new List<Text>();

	public Button openChestButton;

	/// <summary>
	/// Unlike the other callbacks, this one passes a string along with the quest.
	/// </summary>
	public System.Action<ServerObjects.UserSideQuest, string> openChestButtonCb;

	public Button pickQuestButton;

	public System.Action<int> pickQuestButtonCb;

	[SerializeField]
	private Image progressBarImage;

	/// <summary>
	/// Takes two bools; Action parameters have no names, so their meaning is fixed by whoever
	/// invokes it.
	/// </summary>
	public System.Action<bool, bool> progressCb;

	[SerializeField]
	private Text questTitleText;

	[SerializeField]
	private GameObject ready;

	/// <summary>
	/// A long count of seconds, while cost and duration are floats.
	/// </summary>
	private long secondsRemaining;

	[SerializeField]
	private MapHeroPanel[] slotHero;

	public int slotNumber;

	public Button speedUpButton;

	public System.Action<int> speedUpButtonCb;

	[SerializeField]
	private Text speedUpCostText;

	private bool stopUpdate;

	[SerializeField]
	private Text timeLeftText;

	public int tutorialFixedcost = -1;
}
