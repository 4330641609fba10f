/*
 * Plays the account level-up popup, one level at a time, from the highest level whose key the user
 * already holds up to a target level. Setup finds that starting level and loads the sequence
 * prefab; each StartNextLevelUpSequence call advances one level and sends a craft request, whose
 * response fills the sequence with rewards and plays it. The OK buttons first finish a running
 * animation and then move on to the next level, closing the menu once the target is reached.
 * OnEnterVillage finds levels the user reached without holding their key and queues this popup for
 * them.
 */
using Core;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using I2.Loc;

public partial class menu_UserLevelPopup : GameMenu, IGameMenu
{
	#region controlled values
	int tier = 1; //current tier of rewards to show
	int newLvl = 0, currentLvl = 0; //levels for checking which menus to display
	#endregion

	#region Public Methods

	public void Setup (int newLvl)
	{
		this.newLvl = newLvl;
		currentLvl = 0;

		//find the current level
		for (int i = 1; i <= newLvl; i++)
		{
			// A held key marks a level as already handled; levels with no key ID are skipped.
			int keyID = DB.AccountLevelDB.GetAccountLevelData(i).keyID;
			if (keyID <= 0)
			{
				continue;
			}

			if(BlitzHelper.currentUser.keys.ContainsKey(keyID))
			{
				// Ends as the highest held level up to newLvl, even if lower levels lack keys.
				currentLvl = i;
			}
		}
		
		// Example: newLvl 4 with keys held for levels 1 and 2 gives currentLvl 2, so levels 3 and
		// 4 are played; with no keys and newLvl 2 or more, playback starts after level 1.
		if( newLvl >= 2 && currentLvl < 1 )
		{
			currentLvl = 1;
		}

		//load the level up sequence
		LevelUpSequence loadedSequence = GameObject.Instantiate(this.m_LevelUpPrefab);

		if( loadedSequence != null )
		{
			this.m_LevelUpSequence = loadedSequence;
			this.m_LevelUpSequence.Init(currentLvl);
		}

		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, 
		                                      false, false, false, ReadoutEvent.ReadoutCategory.defaulted);

		StartNextLevelUpSequence();
	}
	
	private void StartNextLevelUpSequence()
	{
		// Once currentLvl reaches newLvl the sequence object and the menu are closed.
		if( newLvl <= currentLvl )
		{//done with level ups
			m_LevelUpSequence.Close();
			CloseMenu();
			return;
		}

		//uptick level
		currentLvl++;

		//get level details
		DB.AccountLevelObj levelUpDetails = DB.AccountLevelDB.GetAccountLevelData(currentLvl);

		//play if needed
		if( levelUpDetails != null && levelUpDetails.craftingID != 0 )
		{
			if (m_IsAnimating) return;

			m_IsAnimating = true;
			// m_IsAnimating is set before the request so a second call cannot send another craft
			// while one is in flight.
			ServerManager.Instance.SendMSG_villageCraft(levelUpDetails.craftingID, "userLevelUp", -10, OnLevelUpResponse, 1);
		}
	}

	#endregion

	#region Queries

	private void OnLevelUpResponse(ServerObj_Response respObj)
	{
		if (respObj != null && respObj.success)
		{
			// On success the previous rewards are cleared and every item and currency received
			// becomes a reward tile; a failed or null response still populates unlocks and plays
			// the sequence.
			m_LevelUpSequence.Reset();

			if (respObj.itemsAdded != null)
			{
				foreach (itemsAddedObj item in respObj.itemsAdded)
				{
					listItem_GenericItem lItem = listItem_GenericItem.InstantiateAsItem(item.itemID, item.quantity, false, false, 0);
					m_LevelUpSequence.AddReward(lItem);
				}
			}
			
			if (respObj.curAdded != null)
			{
				foreach (currAddedObj curr in respObj.curAdded)
				{
					listItem_GenericItem lItem = listItem_GenericItem.InstantiateAsCurrency(curr.currencyType, curr.amount, false, true, false, 0);
					m_LevelUpSequence.AddReward(lItem);
				}
			}
		}



		//setup the menu
		m_LevelUpSequence.PopulateUnlocks(currentLvl);

		if( m_LevelUpSequence != null )
		{
			m_LevelUpSequence.PlaySequence(currentLvl);
		}
	}

	#endregion

	#region Button Press Listeners

	public void ButtonOk()
	{
		if(m_IsAnimating)
		{// user closed still playing the animation stop it and go to the end
			StopAllCoroutines();
		}

		// Closes directly when the last level has been shown; otherwise the next level is
		// requested.
		if( newLvl <= currentLvl )
		{
			CloseMenu();
			return;
		}

		StartNextLevelUpSequence();
	}

	public void ButtonOkAnim()
	{
		// A press during the animation only skips to its end; the next press advances.
		m_IsAnimating = m_LevelUpSequence.IsAnimating();
		
		if (m_IsAnimating)
		{//was animating so stop
			StopAllCoroutines();
			
			m_LevelUpSequence.FinshAnimation();
		}
		else
		{
			ButtonOk();
		}
	}
	
	#endregion

	public override void OnMenuClose()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if( m_LevelUpSequence != null )
		{
			m_LevelUpSequence.Close();
			GameObject.Destroy(m_LevelUpSequence);
		}

		// Runs the story tutorial for the user's current level and clears the level-up flag only
		// when that story finishes.
		DB.StoryDB.DoTutorialStoryIfNotDone("Level " + BlitzHelper.currentUser.GetLevel(), () => {
			IntroTutorialManager.isShowingLevelUp = false;
		});

		VillageManager.Instance.SetTopVisible(true,  true, true, true, true, true, true,
		                                      false, false, false, ReadoutEvent.ReadoutCategory.defaulted);

		IntroTutorialManager.ConditionalTutorialsCheck();
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null )
		{
		}
	}

	//check if any level ups have been missed
	public override void OnEnterVillage()
	{
		bool didLevel = false;
		int newLevel = 1;

		// Every level up to the user's level whose key is missing counts as unclaimed; tutorial
		// players claim it silently with no response handler.
		for (int i = 1; i <= BlitzHelper.currentUser.GetLevel(); i++)
		{
			DB.AccountLevelObj level = DB.AccountLevelDB.GetAccountLevelData(i);

			if( level != null && level.keyID > 0 )
			{
				if(!BlitzHelper.currentUser.keys.ContainsKey(level.keyID))
				{
					if(IntroTutorialManager.isTutorial)
					{//tutorial players just get the level up silently
						DB.AccountLevelObj levelData = DB.AccountLevelDB.GetAccountLevelData(i);
						ServerManager.Instance.SendMSG_villageCraft(levelData.craftingID, "userLevelUp", -10, null, 1);
					}
					else
					{
						didLevel = true;
						// Keeps the highest unclaimed level, so one popup covers every missed
						// level up to it.
						newLevel = i;
					}
				}
			}
		}
		
		if( didLevel )
		{
			// Set before queuing the popup; OnMenuClose clears it through the story callback.
			IntroTutorialManager.isShowingLevelUp = true;

			VillageManager.MenuQueue.Add<menu_UserLevelPopup>( VillageManager.MenuType.Menu_UserLevelPopup, (menu) =>
            {
                menu.Setup(newLevel);
			}, -1);
		}
	}
}
