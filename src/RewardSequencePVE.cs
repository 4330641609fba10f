/*
 * Runs the victory screen after a PVE battle is won. Setup is the entry point. It reads the server
 * response and the static battle data to choose which navigation buttons show, builds one reward
 * row per unit, queues item, bounty and invasion rewards, and may drop a chest at the current
 * enemy. Update then gates everything on that chest: while rewards exist nothing advances until
 * the player clicks. After the click, m_RewardsTimer counts down and DoAnimSequence plays the
 * panel, unit XP, reward list and player XP in turn. Player XP ends in a per-frame bar fill driven
 * by XPFXLanded and XPGainedFX, which read before-battle values kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DB;
using Core;
using UI;
using ServerObjects;
using DarkTonic.MasterAudio;

using DG.Tweening;

//Handles the stuff that happens after pve battles are won.
public partial class RewardSequencePVE : MonoBehaviour
{
	//Starting point for all rewards
	public void Setup(ServerObj_Response respObj)
	{
        // Kept for PlayChestDrop, which uses the battle map to place the chest and drops no chest
        // at all when no BattleManager is found.
        mManager = GameObject.FindObjectOfType<BattleManager>();

        tutorialGlowVillage.SetActive(false);
        tutorialGlowWorld.SetActive(false);

        // Both stay null, and the next button stays hidden, unless some battle's needKey matches
        // the current battle's winKey in the loops below.
        nextZone = null;
        nextBattle = null;
        m_NextButton.gameObject.SetActive(false);
        int zoneIndex = 0;
        int battleIndex = 0;

        // The next battle is the one unlocked by winning this one. battleIndex is not reset per
        // zone, so it counts battles across every zone visited so far. break ends only the inner
        // loop.
        BattleDB.BattleDBItem cur = BattleDB.s_Battles[BattleInitData.GetBattleID()];
        foreach (BattleDB.BattleZone zone in BattleDB.GetAllBattleZones().Values)
        {
            foreach (BattleDB.BattleDBItem battle in BattleDB.GetBattlesInZone(zone.ID, BattleInitData.difficulty))
            {
                if (cur.winKey == battle.needKey)
                {
                    this.nextZone = zone;
                    this.nextBattle = battle;
                    nextZoneIndex = zoneIndex;
                    nextBattleIndex = battleIndex;

                    m_NextButton.gameObject.SetActive(true);
                    break;
                }
                battleIndex++;
            }
            zoneIndex++;
        }

        // The game mode picks one button set. Challenge events only go next, and daily dungeon and
        // tower get their own return buttons, with tower also getting share. A story battle that
        // ends its zone offers only the world map. In any other case the buttons keep their scene
        // state, plus the next button chosen above.
        if(BattleInitData.gameMode == GameMode.ChallengeEvent)
        {
	        m_WorldMapButon.gameObject.SetActive(false);
	        m_ReplayButton.gameObject.SetActive(false);
	        m_VillageButton.gameObject.SetActive(false);
	        m_NextButton.gameObject.SetActive(true);
            m_DailyDungeonButton.gameObject.SetActive(false);
            m_TowerButton.gameObject.SetActive(false);
            m_TowerShareButton.gameObject.SetActive(false);
        }
        else if(BattleInitData.gameMode == GameMode.DailyDungeon)
        {
	        m_WorldMapButon.gameObject.SetActive(false);
	        m_ReplayButton.gameObject.SetActive(false);
	        m_VillageButton.gameObject.SetActive(false);
	        m_NextButton.gameObject.SetActive(false);
            m_DailyDungeonButton.gameObject.SetActive(true);
            m_TowerButton.gameObject.SetActive(false);
            m_TowerShareButton.gameObject.SetActive(false);
        }
        else if(BattleInitData.gameMode == GameMode.Tower)
        {
	        m_WorldMapButon.gameObject.SetActive(false);
	        m_ReplayButton.gameObject.SetActive(false);
	        m_VillageButton.gameObject.SetActive(false);
	        m_NextButton.gameObject.SetActive(false);
            m_DailyDungeonButton.gameObject.SetActive(false);
            m_TowerButton.gameObject.SetActive(true);
            m_TowerShareButton.gameObject.SetActive(true);
        }
        else if(BattleInitData.GetBattleID() > 0 && BattleDB.BattleIsLastInZone(BattleInitData.GetBattleID()))
        {
	        m_WorldMapButon.gameObject.SetActive(true);
	        m_ReplayButton.gameObject.SetActive(false);
	        m_VillageButton.gameObject.SetActive(false);
	        m_NextButton.gameObject.SetActive(false);
            m_DailyDungeonButton.gameObject.SetActive(false);
            m_TowerButton.gameObject.SetActive(false);
            m_TowerShareButton.gameObject.SetActive(false);
        }

        // Runs after the mode choice so the tutorial battle overrides it, leaving the glowing
        // village button as the only way out.
        if (BattleManager.Instance().isTutorialBattle)
        {
            tutorialGlowVillage.SetActive(true);
            m_VillageButton.gameObject.SetActive(true);
            m_ReplayButton.gameObject.SetActive(false);
            m_NextButton.gameObject.SetActive(false);
            m_WorldMapButon.gameObject.SetActive(false);
            m_DailyDungeonButton.gameObject.SetActive(false);
            m_TowerButton.gameObject.SetActive(false);
            m_TowerShareButton.gameObject.SetActive(false);
        }

        // This chain runs last and can hide buttons set above. With no battle ID, or with a PVP
        // ID, it hides every button except village. For battles 105 to 107 won for the first time,
        // only the glowing village button shows. Otherwise replay stays visible but becomes
        // non-interactable when the user lacks the PVE stamina this battle costs.
        if (BattleInitData.GetBattleID() <= 0 || BattleInitData.pvpID > 0)
        {
            m_WorldMapButon.gameObject.SetActive(false);
            m_ReplayButton.gameObject.SetActive(false);
            m_NextButton.gameObject.SetActive(false);
            m_DailyDungeonButton.gameObject.SetActive(false);
            m_TowerButton.gameObject.SetActive(false);
            m_TowerShareButton.gameObject.SetActive(false);
        }
        else if (BattleInitData.GetBattleID() == 105 ||
            BattleInitData.GetBattleID() == 106 ||
            BattleInitData.GetBattleID() == 107)
        {
            if (!BattleInitData.battleHasBeenBeatenBefore)
            {
                m_VillageButton.gameObject.SetActive(true);
                tutorialGlowVillage.SetActive(true);

                m_WorldMapButon.gameObject.SetActive(false);
                m_ReplayButton.gameObject.SetActive(false);
                m_NextButton.gameObject.SetActive(false);
                m_DailyDungeonButton.gameObject.SetActive(false);
                m_TowerButton.gameObject.SetActive(false);
                m_TowerShareButton.gameObject.SetActive(false);
            }
        }
        else if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, BattleDB.GetBattleStaminaCost(BattleInitData.GetBattleID()), false) == false)
        {
            m_ReplayButton.interactable = false;
        }

        // Player XP is the sum of every userExpAdded entry; for example, 40 and 60 give 100. A
        // total of zero hides the player profile panel further down.
        userXPTarget = 0;
        if (respObj.userExpAdded != null)
        {
            for (int i = 0; i < respObj.userExpAdded.Length; i++)
            {
                userXPTarget += respObj.userExpAdded[i];
            }
        }

        // Friendship is summed per class ID over every player key, so classFriendship holds one
        // total per class; for example gains of 3 and 5 under one class give 8.
        Dictionary<int, int> classFriendship = new Dictionary<int, int>();
        {
            // friendshipTarget totals every gain across all players and classes before it is
            // stored on the instance.
            int friendshipTarget = 0;
            if (BattleOverData.classFriendshipGained != null)
            {
                foreach (int playerUID in BattleOverData.classFriendshipGained.Keys)
                {
                    foreach (int classID in BattleOverData.classFriendshipGained[playerUID].Keys)
                    {
                        friendshipTarget += BattleOverData.classFriendshipGained[playerUID][classID];
                        if (!classFriendship.ContainsKey(classID))
                            classFriendship.Add(classID, BattleOverData.classFriendshipGained[playerUID][classID]);
                        else
                            classFriendship[classID] += BattleOverData.classFriendshipGained[playerUID][classID];
                    }
                }
            }

            this.friendshipTarget = friendshipTarget;


            // Each hero the user owns gets an entry, with 0 when the server sent none. This way
            // every owned hero gets a reward row even without XP.
            if (BattleOverData.unitExpGained == null)
            {
                BattleOverData.unitExpGained = new Dictionary<int, int>();
            }

            foreach (Character hero in BattleInitData.heroes)
            {
                if (!BattleOverData.unitExpGained.ContainsKey(hero.unitID))
                {
                    if (BlitzHelper.currentUser.units.ContainsKey(hero.unitID))
                    {
                        BattleOverData.unitExpGained.Add(hero.unitID, 0);
                    }
                }
            }

            foreach (int unitID in BattleOverData.unitExpGained.Keys)
            {
                // Both multipliers stay 0 when the response has no entry for this unit. The
                // analytics call is made only when xpMultipliersApplied has an entry.
                float innLoPctApplied = 0;
                float vipexpPctApplied = 0;

                if (respObj.xpMultipliersApplied != null && respObj.xpMultipliersApplied.TryGetValue(unitID, out innLoPctApplied))
                {
                    Singleton<AnalyticsManager>.Instance.DieHeroXPApplied(BlitzHelper.currentUser.units[unitID], BattleOverData.unitExpGained[unitID], innLoPctApplied, BattleOverData.battleID);
                }

                if (respObj.vipXpMultipliersApplied != null)
                {
                    respObj.vipXpMultipliersApplied.TryGetValue(unitID, out vipexpPctApplied);
                }

                // The row starts from the unit's displayExp and receives the gained XP and both
                // multipliers. Rows are kept in m_RewardUnits so OnDestroy can release them.
                GameObject listItemObj = Instantiate(m_RewardUnitListItemPrefab);
                listItem_RewardUnit listItem = listItemObj.GetComponent<listItem_RewardUnit>();
                listItem.Setup(BlitzHelper.currentUser.units[unitID], BlitzHelper.currentUser.units[unitID].displayExp, BattleOverData.unitExpGained[unitID], innLoPctApplied, vipexpPctApplied);
                m_RewardUnits.Add(listItem);
                listItem.transform.SetParent(m_UnitRewardArea, false);

                // A unit whose class gained friendship gets a hidden text with that class total,
                // placed at its row's position. Two units of one class each show the same class
                // total.
                if (classFriendship.ContainsKey(BlitzHelper.currentUser.units[unitID].classID))
                {
                    Text classFriendshipMsg = Instantiate(mPrefabTxtFriendship);
                    classFriendshipMsg.transform.SetParent(this.transform, false);
                    classFriendshipMsg.name = "txtEffect";
                    classFriendshipMsg.text = string.Empty + classFriendship[BlitzHelper.currentUser.units[unitID].classID];
                    classFriendshipMsg.transform.localScale = new Vector3(1f, 1f, 1f);
                    classFriendshipMsg.GetComponent<RectTransform>().position = listItem.transform.position;
                    classFriendshipMsg.gameObject.SetActive(false);
                    m_UnitFriendRewards.Add(classFriendshipMsg.GetComponent<RectTransform>());
                }

            }
        }

        // Initialize returns how many rewards were queued. With none, no chest is dropped and
        // Update stops waiting for a chest click.
        int rewardsCount = m_AnimatedRewardList.Initialize(respObj, userXPTarget);

        noRewards = rewardsCount <= 0;

        if (OutOfKitsuneMessage != null)
        {
            OutOfKitsuneMessage.SetActive(BattleInitData.gameMode == GameMode.Story && noRewards);
        }

        // KitsuneBox is switched on only for story battles beaten before; DoAnimSequence hides it
        // again when the panel appears.
        if (KitsuneBox != null && BattleInitData.battleHasBeenBeatenBefore)
            KitsuneBox.gameObject.SetActive(BattleInitData.gameMode == GameMode.Story);

        if (rewardsCount > 0)
        {
            PlayChestDrop();
        }

        SetupBountyRewards(respObj);
        SetUpInvasionRewards(respObj);
        // The cover's colour is saved and then made fully transparent, so DoAnimSequence can fade
        // it to white and back to this saved colour. The main rect starts at m_RectMainP1 and
        // later jumps to m_RectMainP2.
        m_BGCoverOrigColor = m_BGCover.color;
        m_BGCover.color = new Color(m_BGCover.color.r, m_BGCover.color.g, m_BGCover.color.b, 0f);
        m_RectMain.anchoredPosition = m_RectMainP1;
        m_VictoryText.SetActive(false);
        m_TrumpetLeftSpine.gameObject.SetActive(false);
        m_TrumpetRightSpine.gameObject.SetActive(false);



        gameObject.SetActive(true);


        if (userXPTarget > 0)
        {
            m_EarnedPlayerXPReward = true;
            //Setup PlayerLevelUI
            m_PlayerProfileName.text = BlitzHelper.currentUser.GetUsername();
            // The bar and labels start from the before-battle values saved in PlayerPrefs, falling
            // back to the current level and progress. The bar's anchorMax.x is its fill fraction,
            // so 0.4 shows 40 percent. XPGainedFX later animates from these values to the current
            // ones.
            int playerLevelBeforeBattle = PlayerPrefs.GetInt(DB.AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel());
            m_PlayerProfileLevel.text = LocUtil.Localize("Text_LVL_Abreviated", playerLevelBeforeBattle);
            Vector2 anchorVal = m_PlayerLevelProgressBar.rectTransform.anchorMax;
            float playerExpPctBeforeBattle = PlayerPrefs.GetFloat(DB.AccountLevelDB.S_PlayerPctToLevelBeforeBattle, DB.AccountLevelDB.GetExpPctToNextLevel());
            anchorVal.x = playerExpPctBeforeBattle;
            m_PlayerLevelProgressBar.rectTransform.anchorMax = anchorVal;

            string playerExpTextBeforeBattle = PlayerPrefs.GetString(DB.AccountLevelDB.S_PlayerTextToLevelBeforeBattle, DB.AccountLevelDB.GetExpTextToNextLevel());
            m_PlayerProfileXP.text = playerExpTextBeforeBattle;

            UI.Util.SetPlayerAvatarSprite(m_PlayerProfileImage);
            m_PlayerLevelProgressBar.GetComponent<UITintable>().SetTint(ColorConstants.FromHex("#562EA4FF"));
        }
        else
        {
            m_PlayerProfileName.transform.parent.gameObject.SetActive(false);
        }

        // Called last so that a loot-token tutorial blocks chest clicks from the first frame.
        CheckLootTokenTutorial();
    }
    private void PlayChestDrop()
    {
        // No chest appears in a PVP battle. A first win uses the event chest prefab and a repeat
        // win uses the normal one.
        if (mManager != null)
        {
            if (BattleInitData.pvpID <= 0)
            {
                if (!BattleInitData.battleHasBeenBeatenBefore)
                {
                    mChestInstance = GameObject.Instantiate(m_EventChestPrefab);
                }
                else
                {
                    mChestInstance = GameObject.Instantiate(m_ChestPrefab);
                }

                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear");

                // The new chest is placed at the current enemy and turned toward the camera.
                mChestInstance.transform.position = mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
                mChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
            }
        }
    }

    private void CheckLootTokenTutorial()
    {
        // While the tutorial runs, doingLootTokenTutorial makes OpenChest ignore clicks.
        // LootTokenTutorial checks once per frame and clears the flag once
        // IntroTutorialManager.isTutorial turns false.
        if (IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.LOOT_TOKEN))
        {
            doingLootTokenTutorial = true;
            StartCoroutine(LootTokenTutorial());
        }
    }
    IEnumerator LootTokenTutorial()
    {
        while (IntroTutorialManager.isTutorial)
        {
            yield return null;
        }
        doingLootTokenTutorial = false;
    }

    private void SetupBountyRewards(ServerObj_Response respObj)
    {
        if (respObj.allProgressionEventProgress == null)
        {
            return;
        }

        // One tracker is made for each event ID that resolves to a ProgressionEvent, and each
        // starts hidden. The field keeps only the last one made, and only that one is shown at the
        // end of DoAnimSequence.
        foreach (string eventID in respObj.allProgressionEventProgress.Keys)
        {
            ProgressionEvent progEvent = GSSchedule.GetSchedulableByItem<ProgressionEvent>(eventID);
            if (progEvent != null)
            {                
                m_ProgressionEventTracker = GameObject.Instantiate(m_ProgressionEventTrackerPrefab);
                m_ProgressionEventTracker.transform.SetParent(m_ProgressionEventTrackerLocator, false);
                m_ProgressionEventTracker.transform.localPosition = Vector3.zero;
                m_ProgressionEventTracker.Initialize(progEvent);
                m_ProgressionEventTracker.HideImmediate();
            }
        }
    }

    private GSInvasionEventNotes GetNote(string noteID)
    {
        // Picks one note at random among those sharing the ID. Random.Range with int bounds
        // excludes the upper bound, so the index runs from 0 to Count - 1.
        List<GSInvasionEventNotes> notes = GSInvasionEventNotes.ByNoteId(noteID);
        return notes[UnityEngine.Random.Range(0, notes.Count)];
    }

    private void SetUpInvasionRewards(ServerObj_Response resp)
    {
        // Invasion notes are skipped entirely when quick-loot stamina is zero or the response
        // carries no invasion progress.
        if (Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() == 0)
        {
            return;
        }

        if (resp.eventProgress == null ||
            resp.eventProgress.invasionEventProgress == null ||
            resp.eventProgress.invasionEventProgress.Count == 0)
        {
            return;
        }

        GSInvasionEventNotes noteToShowNextTime = null;

        // Events whose phase is complete, or that have no scheduled InvasionEvent, add nothing.
        for (int i = 0 ; i < resp.eventProgress.invasionEventProgress.Count; ++i)
        {
            InvasionEventProgress invasionEvent = resp.eventProgress.invasionEventProgress[i];
            
            if (invasionEvent.IsPhaseComplete())
            {
                continue;
            }

            InvasionEvent baseEvent = GSSchedule.GetSchedulableByItem<InvasionEvent>(invasionEvent.event_id);
            if (baseEvent == null)
            {
                continue;
            }
            List<GSInvasionEventNotes> campaignNotes = new List<GSInvasionEventNotes>();
            string noteID = null;

            // One special note ID is chosen by priority: same battle, then same zone, then a
            // difficulty move. A move both ways uses the split note if it is set, then the easy
            // note, then the hard note. Each case counts only when its note ID is non-empty. The
            // event's own campaign notes are gathered only when none of these cases applies.
            if (invasionEvent.same_battle == true && !Str.IsEmpty(baseEvent.firstBattleNoteID))
            {
                noteID = baseEvent.firstBattleNoteID;
            }
            else if (invasionEvent.same_zone == true && !Str.IsEmpty(baseEvent.closeNoteID))
            {
                noteID = baseEvent.closeNoteID;
            }
            else if ((invasionEvent.to_easy == true && !Str.IsEmpty(baseEvent.toEasyNoteID)) ||
                     (invasionEvent.to_hard == true && !Str.IsEmpty(baseEvent.toHardNoteID)))
            {
                if (invasionEvent.to_easy == true && invasionEvent.to_hard == true && !Str.IsEmpty(baseEvent.splitDifficultyNoteID))
                {
                    noteID = baseEvent.splitDifficultyNoteID;
                }
                else if (invasionEvent.to_easy == true && !Str.IsEmpty(baseEvent.toEasyNoteID))
                {
                    noteID = baseEvent.toEasyNoteID;
                }
                else if (invasionEvent.to_hard == true && !Str.IsEmpty(baseEvent.toHardNoteID))
                {
                    noteID = baseEvent.toHardNoteID;
                }
            }

            else if (invasionEvent.notes != null)
            {
                for (int j = 0; j < invasionEvent.notes.Length; ++j)
                {
                    campaignNotes.Add(GetNote(invasionEvent.notes[j]));
                }
            }

            // Because the branches above exclude each other, the list holds either the campaign
            // notes or the single special note.
            if (!Str.IsEmpty(noteID))
            {
                campaignNotes.Add(GetNote(noteID));
            }      

            // Only one note is opened per call: the last note of the first event whose
            // "ShownFirstNote" plus event ID key is missing from BlitzPlayerPrefs. The key is
            // written first, so a later victory finds it and opens nothing for that event. Events
            // whose key exists leave the search open for later events.
            if (noteToShowNextTime == null)
            {
                if (campaignNotes.Count > 0)
                {
                    string key = Str.Build("ShownFirstNote", invasionEvent.event_id);

                    if (!BlitzPlayerPrefs.HasKey(key))
                    {
                        BlitzPlayerPrefs.SetInt(key, 1);
                        noteToShowNextTime = campaignNotes[campaignNotes.Count - 1];
                        BattleUIManager.Instance().OpenNote(noteToShowNextTime, baseEvent);
                    }
                }
            }
            // Every collected note is added to the animated reward list, whether or not a note was
            // opened.
            for (int j = 0; j < campaignNotes.Count; ++j)
            {
                m_AnimatedRewardList.AddInvasionNote(campaignNotes[j], baseEvent);
            }
        }
    }

	public void ButtonVillage()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// Unlike ButtonMap, this sets returnToVillageHome before entering the village; otherwise
		// the two handlers do the same thing.
		BattleInitData.returnToVillageHome = true;
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	public void ButtonTowerShare()
	{
		// The button is greyed out and disabled before the message is sent, so repeated presses
		// are blocked. The floor sent is the previous in-progress floor index plus one; for
		// example, index 4 sends 5.
		UIDesaturater.SetDesaturated(m_TowerShareButton.gameObject, desaturated: true);
		m_TowerShareButton.interactable = false;
		ServerManager.Instance.SendMsg_TeamShareTower(Singleton<TowerManager>.Instance.PreviousInProgressFloorIndex + 1, BattleManager.Instance().characterManager.BaseHeros().ToArray(),
			resp =>
			{
				// Nothing for now
			}
		);

	}

	public void ButtonSkipRewardSequence()
	{
		// Removing the skip button and setting both flags shortens the wait in AnimUnitXP and
		// tells the animated reward list to skip as well.
		if (SkipButton != null)
			Object.Destroy(SkipButton);
		skipRewardSequence = true;
		m_AnimatedRewardList.m_SkipRewardSequence = true;
	}

	public void ButtonMap()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	IEnumerator AnimPlayerFriendship()
	{
		yield return null;
	}

	IEnumerator AnimUnitXP()
	{
		// The count loop plays only while the bars fill. Every row under m_UnitRewardArea starts
		// at once. The wait lasts RewardXPBar.BASE_ANIMATION_DURATION, or 0.01 s when skipped, and
		// then the sound stops. If no sound result was returned, an error is logged instead.
		string soundName = "ui_victorypanel_characterxp_count_loop";
		PlaySoundResult xpSoundResult = Singleton<AudioManager>.Instance.PlaySound(soundName, 0f);

		foreach (Transform rewardObj in m_UnitRewardArea)
		{
			rewardObj.GetComponent<listItem_RewardUnit>().StartAnim();
		}

		if (!skipRewardSequence)
			yield return new WaitForSeconds(RewardXPBar.BASE_ANIMATION_DURATION);
		else
			yield return new WaitForSeconds(.01f);

		if (xpSoundResult != null)
		{
			Singleton<AudioManager>.Instance.StopSound(xpSoundResult);
		}
		else
		{
			Debug.LogError(string.Format("RewardsSequnecePVE.AnimUnitXP: Null play sound result from sound id {0}.", soundName));
		}
	}

	IEnumerator AnimPlayerXP()
	{
		// After m_XPSequenceStartDelay, a flash is spawned on the XP reward item. 0.8 s later the
		// zinger plays and XPFXTimer hands over to Update, which waits m_XPDelay more before
		// calling XPFXLanded. Without player XP nothing follows.
		yield return new WaitForSeconds(m_XPSequenceStartDelay);

		if (m_EarnedPlayerXPReward)
		{
			GameObject flash = Instantiate(m_FXXPBarFlash, m_AnimatedRewardList.m_XPItemRef.transform.position, m_FXXPBarFlash.transform.rotation, m_AnimatedRewardList.m_XPItemRef.transform);
			flash.gameObject.SetActive(true);
			yield return new WaitForSeconds(.8f);
			ZoopAnimation.StartZoop(m_FXXPZinger.gameObject);
			XPFXTimer = true;
		}

		yield return null;
	}

	IEnumerator DoAnimSequence()
	{
		// The steps run in a fixed order. The cover fades to white, then the main rect snaps to
		// P2. Its zero-length tween's callback starts the confetti and clears wait. The cover then
		// fades back, and friendship, unit XP, reward list and player XP each run to completion
		// before the next starts.
		if (KitsuneBox != null && KitsuneBox.gameObject.activeSelf)
		{
			KitsuneBox.gameObject.SetActive(false);
		}

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_appear");
		m_BGCover.DOColor(Color.white, .3f);
		yield return new WaitForSeconds(.3f);

		bool wait = true;
		BattleUIManager.Instance().battleOptionsMenu.gameObject.SetActive(false);

		m_RectMain.DOAnchorPos(m_RectMainP2, 0f).OnComplete(new TweenCallback(delegate ()
		{
			if (m_ConfettiRight != null)
			{
				m_ConfettiRight.gameObject.SetActive(true);
				m_ConfettiRight.Clear();
				m_ConfettiRight.Simulate(0f, true, true);
				m_ConfettiRight.Play();
			}
			if (m_ConfettiLeft != null)
			{
				m_ConfettiLeft.gameObject.SetActive(true);
				m_ConfettiLeft.Clear();
				m_ConfettiLeft.Simulate(0f, true, true);
				m_ConfettiLeft.Play();
			}
			wait = false;
		}));

		while (wait)
			yield return null;

		m_BGCover.DOColor(m_BGCoverOrigColor, 0.5f);

		m_VictoryText.SetActive(true);
		m_TrumpetLeftSpine.gameObject.SetActive(true);
		m_TrumpetRightSpine.gameObject.SetActive(true);
		// The battle UI canvas is disabled as the victory text and trumpets appear, and the
		// options menu was hidden above.
		BattleUIManager.Instance().canvas.enabled = false;
		yield return AnimPlayerFriendship();

		yield return AnimUnitXP();

		yield return m_AnimatedRewardList.RewardListItemAnimate();

		yield return AnimPlayerXP();

		if (m_ProgressionEventTracker != null)
		{
			m_ProgressionEventTracker.Show(false, submenu_SummonerProgressionTracker.DelayDuration.Immediate);
		}

		// The skip button is removed when the sequence ends, whether or not it was pressed.
		if (SkipButton != null)
			Object.Destroy(SkipButton);
		yield return null;
	}

	void OnDestroy()
	{
		// Both count loops are stopped by name only when the AudioManager still exists. The chest
		// spawned by PlayChestDrop is destroyed together with this screen.
		if (AudioManager.Exists())
		{
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_playerxp_count_loop");
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_characterxp_count_loop");
		}

		foreach (listItem_RewardUnit rewardItem in m_RewardUnits)
		{
			Destroy(rewardItem);
		}
		m_RewardUnits.Clear();

		if (mChestInstance != null)
		{
			Destroy(mChestInstance);
		}
	}

	private bool OpenChest()
	{
		// Once opened, this returns true on every later call. Until then, frames without the left
		// button held, or frames during the loot-token tutorial, return false and keep Update
		// waiting.
		if (mOpened || !Input.GetMouseButton(0) || doingLootTokenTutorial)
        {
	        return mOpened;
        }
        
        // A click anywhere opens the chest. A click inside the chest's screen circle triggers its
        // death animation. The circle's radius is the screen distance from the mesh centre to a
        // point 1.5 bounds-extent lengths above it. A click outside the circle, or having no
        // chest, halves the remaining reward delay instead; for example, 2 s becomes 1 s.
        mOpened = true;

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open");
        if(mChestInstance != null)
        {
            SkinnedMeshRenderer mesh = mChestInstance.GetComponentInChildren<SkinnedMeshRenderer>();
            Vector3 chestScreenPosition = Camera.main.WorldToScreenPoint(mesh.bounds.center);
            Vector3 chestTopScreenPosition = Camera.main.WorldToScreenPoint(
                mesh.bounds.center + (1.5f * mesh.bounds.extents.magnitude * Vector3.up));
            if (Core.Util.SqrDistance(Input.mousePosition, chestScreenPosition) < Core.Util.SqrDistance(chestTopScreenPosition, chestScreenPosition))
            {
                Animator[] animators = mChestInstance.GetComponentsInChildren<Animator>();
                foreach (Animator animator in animators)
                {
                    if (animator != null)
                    {
                        animator.SetBool("death", true);
                    }
                }
                return true;
            }
        }

        m_RewardsTimer *= 0.5f;
		return true;
	}

	void Update()
	{
		// Have to open the chest before rewards will appear, unless there are no rewards
        if(!noRewards && !OpenChest())
        {
	        return;
        }

        // The delay counts down only after the chest is open. animStarted makes sure
        // DoAnimSequence starts just once.
        m_RewardsTimer -= Time.deltaTime;
		if (m_RewardsTimer <= 0f && !animStarted)
		{
			animStarted = true;
			StartCoroutine(DoAnimSequence());
		}

		if (XPFXTimer)
		{
			// m_FXTimer accumulates only after AnimPlayerXP sets XPFXTimer. LevelGained compares
			// the saved before-battle level with the current one, so any level change produces a
			// single rollover.
			m_FXTimer += Time.deltaTime;
			if (m_FXTimer > m_XPDelay)
			{
				XPFXTimer = false;

				LevelGained = PlayerPrefs.GetInt(AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel()) != BlitzHelper.currentUser.GetLevel();

				XPFXLanded();
			}
		}

		// While XPFXCouroutine is set, Update calls XPGainedFX every frame until the bar settles.
		if (XPFXCouroutine)
			XPGainedFX();
	}

	public void XPFXLanded()
	{
		m_FXXPBarFlash.gameObject.SetActive(true);

		m_PlayerProfileXP.gameObject.SetActive(false);
		m_PlayerLevelProgressBar.GetComponent<UITintable>().StartCrossFade(ColorConstants.FromHex("#CF67F2"), 0.3f);
		XPFXCouroutine = true;

		// inbetweenValue is the bar distance still to cover. After a level-up it is the rest of
		// the old level, so 0.7 before gives 0.3. Without one it is the gain, so 0.6 now minus 0.4
		// before gives 0.2.
		if (LevelGained)
			inbetweenValue = Mathf.Clamp01(1 - PlayerPrefs.GetFloat(DB.AccountLevelDB.S_PlayerPctToLevelBeforeBattle, DB.AccountLevelDB.GetExpPctToNextLevel()));
		else
			inbetweenValue = DB.AccountLevelDB.GetExpPctToNextLevel() - PlayerPrefs.GetFloat(DB.AccountLevelDB.S_PlayerPctToLevelBeforeBattle, DB.AccountLevelDB.GetExpPctToNextLevel());
	}

	private void XPGainedFX()
	{
		// m_Timer rises from 0 to 1 over about one second of frames. Before a rollover the bar
		// grows from the saved fraction by inbetweenValue times m_Timer; after a rollover it grows
		// from 0.
		if (m_Timer <= 1)
		{
			m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);

			if (XPRollOver)
				m_CurrentValue = inbetweenValue * m_Timer;
			else
				m_CurrentValue = PlayerPrefs.GetFloat(DB.AccountLevelDB.S_PlayerPctToLevelBeforeBattle, DB.AccountLevelDB.GetExpPctToNextLevel()) + inbetweenValue * m_Timer;

			Vector2 anchorVal = m_PlayerLevelProgressBar.rectTransform.anchorMax;
			anchorVal.x = m_CurrentValue;
			m_PlayerLevelProgressBar.rectTransform.anchorMax = anchorVal;

			// At the end, a pending level-up zooms the level label, resets the timer, stores 0 as
			// the before fraction and calls XPFXLanded again. With LevelGained now false,
			// inbetweenValue becomes the current fraction, for example 0.4, so the bar refills
			// from 0 to 0.4. Otherwise the bar snaps to the current values, restores its tint and
			// text, and the per-frame calls stop.
			if (m_Timer >= 1)
			{
				m_PlayerProfileLevel.text = LocUtil.Localize("Text_LVL_Abreviated", BlitzHelper.currentUser.GetLevel());
				if (LevelGained && !XPRollOver)
				{
					ZoopAnimation.ForceZoop(m_PlayerProfileLevel.gameObject);
					XPRollOver = true;
					LevelGained = false;
					m_Timer = 0;
					m_CurrentValue = 0f;
					PlayerPrefs.SetFloat(DB.AccountLevelDB.S_PlayerPctToLevelBeforeBattle, 0f);
					XPFXLanded();
				}
				else
				{
					m_PlayerLevelProgressBar.GetComponent<UITintable>().StartCrossFade(ColorConstants.FromHex("#562EA4FF"), 0.1f);
					m_PlayerProfileXP.gameObject.SetActive(true);
					m_PlayerProfileXP.text = DB.AccountLevelDB.GetExpTextToNextLevel();
					anchorVal.x = DB.AccountLevelDB.GetExpPctToNextLevel();
					m_PlayerLevelProgressBar.rectTransform.anchorMax = anchorVal;
					XPFXCouroutine = false;
				}
			}
		}
	}
}
