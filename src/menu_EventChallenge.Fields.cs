/*
 * Backs the event challenge screen, mostly with names that lack the m_ prefix. Two progress
 * displays appear side by side, a full and a short one, each with a filled RectTransform, an image
 * and a checkpoint parent. Checkpoint items, a final reward, texts, a fight button and a hero
 * picker are all set in the Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventChallenge that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventChallenge
{
	[SerializeField]
	private Text aboveFight;

	[SerializeField]
	private Text allBattlesComplete;

	[SerializeField]
	private RectTransform barFilled;

	[SerializeField]
	private Transform checkpointParent;

	[SerializeField]
	private Transform checkpointParentShort;

	/// <summary>
	/// A plain GameObject, unlike checkpointToCollect and finalReward, which are typed checkpoint
	/// items.
	/// </summary>
	[SerializeField]
	private GameObject checkpointPrefab;

	/// <summary>
	/// Same type as finalReward; both are serialized checkpoint items.
	/// </summary>
	[SerializeField]
	private listItem_EventChallengeCheckpoint checkpointToCollect;

	/// <summary>
	/// The only field here not marked SerializeField, so it holds runtime state and is not saved
	/// with the prefab.
	/// </summary>
	private GSChallengeEventBattle currentChallengeBattle;

	[SerializeField]
	private GameObject darkBG;

	[SerializeField]
	private Button fight;

	[SerializeField]
	private Text fightButtonText;

	[SerializeField]
	private listItem_EventChallengeCheckpoint finalReward;

	[SerializeField]
	private Text floorsComplete;

	[SerializeField]
	private GameObject headerInfo;

	[SerializeField]
	private subMenu_HeroPicker heroPicker;

	[SerializeField]
	private TooltipButton infoButton;

	[SerializeField]
	private GameObject m_GuildInfo;

	[SerializeField]
	private Text m_Honour;

	[SerializeField]
	private Text m_Rank;

	[SerializeField]
	private Text progress;

	[SerializeField]
	private Image progressBar;

	[SerializeField]
	private Text progressHeader;

	[SerializeField]
	private RectTransform shortBarFilled;

	[SerializeField]
	private Image shortProgressBar;

	[SerializeField]
	private Text title;

	[SerializeField]
	private EventChallengeTooltip tooltip;

	[SerializeField]
	private GameObject window;
}
