using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_EventChallengeCheckpoint that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_EventChallengeCheckpoint
{
	public bool beaten;

	public RectTransform box;

	public GSChallengeEventBattle challengeBattle;

	[SerializeField]
	private GameObject checkmark;

	public GameObject collectReadyBackground;

	public bool collected;

	private System.Action<listItem_EventChallengeCheckpoint> onTapped;

	[SerializeField]
	private SpriteSwapper reward;

	public GSItem rewardItem;

	public GSCharacter staticCharacter;

	public Transform tooltipPosition;
}
