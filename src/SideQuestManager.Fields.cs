using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of SideQuestManager that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class SideQuestManager
{
	private int cacheDuration;

	private int cacheDurationToPickFrom;

	private long cacheExpireTime;

	private long cacheExpireTimeToPickFrom;

	private Action<List<ServerObjects.UserSideQuest>> onComplete;

	private Action<List<ServerObjects.UserSideQuest>> onCompleteToPickFrom;

	public long refreshSecondsRemaining;

	private bool updating;

	private bool updatingToPickFrom;

	public List<ServerObjects.UserSideQuest> userSideQuests = new List<ServerObjects.UserSideQuest>();

	private List<ServerObjects.UserSideQuest> userSideQuestsToPickFrom = new List<ServerObjects.UserSideQuest>();
}
