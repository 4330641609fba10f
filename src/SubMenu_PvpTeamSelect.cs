/*
 * Runs the team-pick screen before a PvP or tournament match: the player fills up to the
 * slot-panel count with their own units, either by tapping a unit in a scrolling list or by
 * dragging it onto a slot, and sees the opponent's team and power totals. Initialize must be
 * called first; it stores the opponent response and tournament, builds the unit list, and restores
 * the slots saved by OnDisable through PlayerPrefs. Update runs touch, drag and drop by hand each
 * frame, while m_SelectedUnits and m_HeroPanelData together decide which units are slotted and
 * which are filtered out of the list. StartBattle sends the chosen team to the server and starts
 * the battle when the reply arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using I2.Loc;
using Core;
using System.Linq;
using ServerObjects;
using DB;

public partial class SubMenu_PvpTeamSelect : MonoBehaviour, IGameMenu
{
	private static readonly int MAX_LOADED_UNITS = 4;
	private static readonly int INVALID_ID = -1;
	private static readonly int MIN_UNITS = 1;
	private static readonly int MAX_UNITS = 4;
	private static readonly int MAX_SELECTABLE_UNITS = 4;
	/// <summary>
	/// Formatted with the slot index, so slot 2 is stored under "PvpSelectUnitIDInSlot2";
	/// tournament slots use the separate key below, so the two modes keep their own saved teams.
	/// </summary>
	public static readonly string REMEMBER_SELECTED_UNIT_KEY = "PvpSelectUnitIDInSlot{0}";
	private static readonly string REMEMBER_TOURNAMENT_UNIT_KEY = "TournamentUnitIDInSlot{0}";

	private void Awake()
	{
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
		m_PropertyTooltipZoop.gameObject.SetActive(false);
	}

	/// <summary>
	/// Pairs with the unsubscribe in OnDisable, so a disabled menu gets no pet events.
	/// </summary>
	private void OnEnable()
	{
		PetManager.OnPetActivated += OnPetActivated;
	}
	private void OnDisable()
	{
		PetManager.OnPetActivated -= OnPetActivated;

		// Save slot data locally
		// We clear out the character data to make sure we aren't persisting
		// LV-scaled data.
		for( int i = 0; i < m_SelectedUnits.Length; ++i )
		{
			var unit = m_SelectedUnits[i];
			// In a tournament the slotted Character is a generated copy with capped rank and
			// experience, so it is swapped for the user's own unit of the same class before its id
			// is saved.
			if( m_Tournament != null && unit != null )
			{
				unit = BlitzHelper.currentUser.GetUnitByClassID( unit.classID );
			}
			string unitKeyFormat = (m_Tournament != null) ? REMEMBER_TOURNAMENT_UNIT_KEY : REMEMBER_SELECTED_UNIT_KEY;
			PlayerPrefs.SetInt(string.Format(unitKeyFormat, i), unit != null ? unit.unitID : INVALID_ID);
		}
	}

	/// <summary>
	/// Hand-rolled input loop: a press on a slot panel starts a touch, and moving it far enough
	/// turns it into a drag out of the slot. A unit being dragged follows the pointer until
	/// release, and the list edge gradients are refreshed.
	/// </summary>
	private void Update()
	{
		//Change cost color if user can't afford it
		if( BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.coins, Mathf.CeilToInt(m_RefreshCost), false ) )
		{
			m_NewEnemyCost.color = Color.white;
		}
		else
		{
			m_NewEnemyCost.color = ColorConstants.outOfResources;
		}

		//Handle touch input to pull units out of the slots
		if( Input.GetMouseButtonDown(0) )
		{
			for( int i = 0; i < m_SelectedPanels.Length; ++i )
			{
				Rect r = Util.ScreenRectForRectTransform( m_SelectedPanels[i].transform as RectTransform, null );
				if( r.Contains( Input.mousePosition ) )
				{
					m_InTouch = true;
					m_TouchedWindowIndex = i;
					m_InitialTouchPosition = Input.mousePosition;
					break;
				}
			}
		}

		if( m_InTouch == true )
		{
			if( Input.GetMouseButton(0) == true )
			{
				//Cancel any touches within bounds.  We check for bounds since we can make a mistake
				//during taps which we do not want to count as a hold event.
				Rect r = Util.ScreenRectForRectTransform( m_SelectedPanels[m_TouchedWindowIndex].transform as RectTransform, null );
				if( r.Contains( Input.mousePosition ) == false ||
					(Input.mousePosition - m_InitialTouchPosition).magnitude > Screen.width * 0.01f )
				{
					// Locked slots cannot be emptied by dragging.
					if( m_SelectedPanels[m_TouchedWindowIndex].isLocked == false )
					{
						OnWindowDrag( m_TouchedWindowIndex );
					}
				}
			}
			else
			{
				m_InTouch = false;
			}
		}

		//Handle dragging back into the selection area
		if( m_DraggingUnitID != INVALID_ID )
		{
			SafeZoneManager.SafeZone safeZone = SafeZoneManager.Instance.GetSafeZoneFromCalculation();
			Vector2 pos = m_DraggableUnitTile.GetRectTransform().anchoredPosition;

			// The screen pointer is divided by the canvas scale to get canvas units, then shifted
			// by the safe zone's left inset so the tile stays under the finger on notched screens.
			pos = (Vector2)((Input.mousePosition) / Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform()));
			pos.x -= safeZone.left;
			m_DraggableUnitTile.GetRectTransform().anchoredPosition = pos;

			//end dragging
			if( Input.GetMouseButton(0) == false )
			{
				UnitDroppedEvent();
			}

			m_Dragging = true;
			for( int i=0; i < m_SelectedPanels.Length; ++i )
			{
                m_SelectedPanels[i].Unselect();
				m_SelectedPanels[i].SetDragging( m_Dragging );
			}
		}
		else
		{
			m_Dragging = false;
			for( int i=0; i < m_SelectedPanels.Length; ++i )
			{
				m_SelectedPanels[i].SetDragging( m_Dragging );
			}
		}

		//Enable the hero edge gradients if we have a grid that has scrollable overflow and is not scrolled to an edge
		if( m_ScrollBox.scrollRect != null )
		{
			Rect p = m_ScrollBox.scrollRect.viewport.rect;
			// If the content is narrower than the viewport nothing can scroll, so both gradients
			// hide. Otherwise the left one shows once scrolled past the start and the right one
			// until the end is reached.
			if( p.width > m_ScrollBox.scrollRect.content.rect.width )
			{
				m_LeftEdgeGradient.gameObject.SetActive(false);
				m_RightEdgeGradient.gameObject.SetActive(false);
			}
			else
			{
				m_LeftEdgeGradient.gameObject.SetActive( m_ScrollBox.scrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON );
				m_RightEdgeGradient.gameObject.SetActive( m_ScrollBox.scrollRect.normalizedPosition.x < (1f - Util.SUPER_LOW_PRECISION_EPSILON) );
			}
		}
	}

	/// <summary>
	/// Spends coins to reroll the opponent. It is ignored in a tournament, and also when the coin
	/// check (called with true here, unlike in Update) fails.
	/// </summary>
	public void ButtonNewOpponent( )
	{
		//If this is a tournament match, we always have a single opponent.
		if( m_Tournament != null || !BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.coins, Mathf.CeilToInt(m_RefreshCost), true ) )
		{
			return;
		}

		// Input stays blocked and the button disabled until OnNewOpponent handles the reply.
		LoadingManager.Instance.EnableInputBlocker();
		m_NewEnemyButton.interactable = false;

		//Start new request
		BrawlManager.Instance.NewOpponent(OnNewOpponent);
	}

	/// <summary>
	/// On a failed or empty reply the blocker and button are restored and the manager handles the
	/// error. Otherwise the new opponent is shown and the brawl is fetched again to flag whether
	/// this opponent shares the player's brawl.
	/// </summary>
	private void OnNewOpponent( ServerObj_Response response )
	{
		if (response == null || response.success == false || response.oppData == null)
		{
			LoadingManager.Instance.DisableInputBlocker();
			m_NewEnemyButton.interactable = true;
			BrawlManager.Instance.HandleNullBrawlResponse();
			return;
		}

		SetOpponenent(response);
		BrawlManager.Instance.GetBrawl((Brawl brawl) =>
		{
			if(brawl == null)
			{
				// With no brawl data the manager's handler runs, and its callback closes the
				// enclosing versus menu if there is one.
				BrawlManager.Instance.HandleNullBrawlResponse(() => 
				{
					menu_PvpVersusMenu vsMenu = this.GetComponentInParent<menu_PvpVersusMenu>();
					if (vsMenu != null)
					{
						vsMenu.CloseMenu();
					}
				});
				return;
			}

			// Only the first opponent in the cached list is checked, as everywhere else on this
			// screen.
			m_InYourBrawl.SetActive(brawl.users.Any(x => x.userID == m_CachedOppData[0].userID));

			m_NewEnemyButton.interactable = true;
		});

		// Runs right after the brawl request is made, not inside its callback, so input is open
		// again before the brawl reply comes.
		LoadingManager.Instance.DisableInputBlocker();
	}

	private void UpdateNewOppCost( int refreshCount )
	{
		// The cost grows with the reroll count the server sends back; the float is kept for the
		// affordability check in Update.
		m_RefreshCost = BrawlManager.CalculateNewOpponentCost(refreshCount);
		m_NewEnemyCost.text = m_RefreshCost.ToString();
	}

	/// <summary>
	/// Hides every enemy panel, then fills them in order, one per valid unit of the first opponent.
	/// It skips null units, INVALID_ID classes and class ids with no static data, and rebuilds
	/// m_EnemyUnits, which are the Characters used in battle.
	/// </summary>
	private void UpdateEnemies()
	{
		for( int i=0; i < m_EnemyPanels.Length; ++i )
		{
			m_EnemyPanels[i].gameObject.SetActive(false);
		}

		// Panels are indexed by m_EnemyUnits.Count, so skipped units leave no gaps in the
		// displayed row.
		m_EnemyUnits.Clear();
		if( m_CachedOppData[0].units == null )
		{
			return;
		}

		int totalOpponentPower = 0;
		foreach( pvpUnitObj unit in m_CachedOppData[0].units.Values )
		{
			if( unit == null || unit.classID == INVALID_ID )
			{
				continue;
			}

			GSCharacter gsc = GSCharacter.ByClassID(unit.classID);
			if(gsc == null)
			{
				continue;
			}

			bool lvCapped = false;
			int adjustedLV = unit.exp;

			int adjustedRank = unit.rank;
			// In a tournament the opponent is capped the same way as the player's own units in
			// InitHeroes. Rank is the lower of the tournament cap for the rarity and the unit's
			// rank, and the experience value is capped by rarity too.
			if( m_Tournament != null )
			{
				//While player won't get different units back if they lose, it is reasonable to limit losses
				//to what units the user can actually slot, because ideally, players are beaten with their best
				//units at the time.
				adjustedRank = Mathf.Min( m_Tournament.GetRankForRarity(gsc.rarity), unit.rank );

				int lvCap = m_Tournament.GetExpForRarity(gsc.rarity);
				if( adjustedLV >= lvCap )
				{
					adjustedLV = lvCap;
					lvCapped = true;
				}
			}

			Character enemyCharacter = Character.FromCharacter(gsc, adjustedLV, adjustedRank, unit.unitID, unit.upgrades, unit.unitKeys );
			// Gives the enemy the first pet tied to its unit id, or null when there is none or the
			// opponent has no pet list.
			enemyCharacter.OverridePet(m_CachedOppData[0].pets == null ? null : m_CachedOppData[0].pets.FirstOrDefault(pet => pet != null && pet.unitID == unit.unitID));
			m_EnemyPanels[m_EnemyUnits.Count].gameObject.SetActive(true);
			// The rounded power shown on the panel is also what goes into the opponent total, so
			// the total matches the sum of the visible numbers.
			int unitPower = Mathf.RoundToInt(enemyCharacter.displayPower);
			m_EnemyPanels[m_EnemyUnits.Count].Setup(enemyCharacter);
			m_EnemyPanels[m_EnemyUnits.Count].m_HeroPower.text = unitPower.ToString();

			if( m_Tournament != null )
			{
				m_EnemyPanels[m_EnemyUnits.Count].SetLevel( enemyCharacter.rarity, enemyCharacter.level, enemyCharacter.level >= m_Tournament.GetLevelForRarity(enemyCharacter.rarity) );
			}

			m_EnemyPanels[m_EnemyUnits.Count].Unselect();

			totalOpponentPower += unitPower;
			m_EnemyUnits.Add(enemyCharacter);
		}

		m_OpponentPowerTotal.text = totalOpponentPower.ToString();
	}

	/// <summary>
	/// Works in two taps. The first tap on a filled slot highlights it and clears the highlight
	/// from the rest; a second tap on the highlighted slot empties it, shows the empty-slot art and
	/// returns the unit to the list.
	/// </summary>
	public void ButtonClearSlot( int slotIndex )
	{
		Character character = m_SelectedUnits[slotIndex];
		if( character == null )
		{
			return;
		}

		// Slots may only hold units that have a list entry; otherwise nothing changes, apart from
		// an error log.
		if( !m_HeroPanelData.ContainsKey( character.unitID ) )
		{
			Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", character.unitID));
			return;
		}

		if( !m_SelectedPanels[ slotIndex ].m_Selected.activeSelf )
		{
			for( int i=0; i < m_SelectedPanels.Length; ++i )
			{
				m_SelectedPanels[i].Unselect();
			}
			m_SelectedPanels[ slotIndex ].Select();
		}
		else
		{
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			GetComponent<ScaleBounce>().m_TargetTransforms[ slotIndex ].gameObject.SetActive(true);
			m_SelectedPanels[ slotIndex ].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot", false);
			m_SelectedPanels[ slotIndex ].m_CharacterPortrait.m_RarityImage.gameObject.SetActive( false );
			m_SelectedPanels[ slotIndex ].m_HeroPower.transform.parent.gameObject.SetActive(false);
			m_SelectedPanels[ slotIndex ].m_MaxLevel.gameObject.SetActive(false);
			m_SelectedPanels[ slotIndex ].m_LevelText.SetActive(false);
			m_SelectedPanels[ slotIndex ].Unselect();
			m_SelectedPanels[ slotIndex ].InvalidateCharacter();
			// UpdateSelectedHeroes clears the unit's selected flag, so the filter shows it in the
			// list again.
			m_SelectedUnits[ slotIndex ] = null;

			UpdateSelectedHeroes();
		}
	}

	/// <summary>
	/// Selecting the panel first makes ButtonClearSlot take its clearing branch straight away. The
	/// removed character is then picked up as a dragged tile, so it can be dropped in another slot
	/// or back in the list.
	/// </summary>
	private void OnWindowDrag( int slotIndex )
	{
		Character character = m_SelectedUnits[slotIndex];
		if( character == null )
		{
			return;
		}

		if( !m_HeroPanelData.ContainsKey( character.unitID ) )
		{
			Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", character.unitID));
			return;
		}

		AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		m_SelectedPanels[slotIndex].Select();
		ButtonClearSlot( slotIndex );
		UnitDragStartEvent(character, 0);
	}

	/// <summary>
	/// Starts a drag from the list or from a slot. Marking the entry selected hides it from the
	/// list through ScrollBoxFilter, and the list is frozen so it does not scroll under the finger.
	/// </summary>
	private void UnitDragStartEvent( Character character, int unitIndex )
	{
        m_HeroPanelData[character.unitID].SetSelected(true);

		m_ScrollBox.ApplyFilter(ScrollBoxFilter);
		m_ScrollBox.scrollRect.enabled = false;
        m_DraggableUnitTile.InitializeStaticCharacter( character );
		ZoopAnimation.StartZoop( m_DraggableUnitTile.gameObject, true );
		m_DraggingUnitID = character.unitID;
		AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		// Runs the frame logic at once so the tile sits under the pointer on the first frame
		// instead of one frame late.
		Update();
	}

	/// <summary>
	/// A long press on a list unit opens its info menu instead of dragging it.
	/// </summary>
	private void UnitHoldEvent( Character character, int unitIndex )
	{
		if( character == null )
		{
			return;
		}

		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) => 
		{
			menu.Setup(character, false);
		});
	}

	/// <summary>
	/// Resolves a drop by screen rect under the pointer. On a slot, the held unit replaces whatever
	/// is there, and UpdateSelectedHeroes returns the old unit to the list. Anywhere else the unit
	/// goes back to the list, and a drop on the enemy row opens a tooltip.
	/// </summary>
	private void UnitDroppedEvent()
	{
		int selectionIndex = Array.FindIndex(m_SelectedPanels, x => Util.ScreenRectForRectTransform( x.transform as RectTransform, null ).Contains( Input.mousePosition ));
		int enemyViewIndex = Array.FindIndex(m_EnemyPanels, x => Util.ScreenRectForRectTransform( x.transform as RectTransform, null ).Contains( Input.mousePosition ));
		if( selectionIndex >= 0 )
		{
			LoadUnit( selectionIndex, m_HeroPanelData[m_DraggingUnitID].Character );
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
		}
		else
		{
			m_HeroPanelData[m_DraggingUnitID].SetSelected(false);
			m_ScrollBox.ApplyFilter(ScrollBoxFilter);
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			if( enemyViewIndex >= 0 )
			{
				Tooltip.Get().OpenTooltip("PvpEnemies");
			}
		}
		ZoopAnimation.StartZoop( m_DraggableUnitTile.gameObject, false );
		m_DraggingUnitID = INVALID_ID;
		UpdateUnitScrollRect();
	}

	private void UpdateUnitScrollRect()
	{
		m_ScrollBox.scrollRect.enabled = true;
		// Clamping stops the list staying scrolled past an end after its item count changes.
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
	}

	/// <summary>
	/// Puts c in the slot and fills the slot panel with it. Callers pass the list entry's
	/// Character, which in a tournament is the capped copy, so the shown power and the battle use
	/// the capped stats.
	/// </summary>
	private void LoadUnit( int selectionIndex, Character c )
	{
		m_SelectedUnits[selectionIndex] = c;

		GetComponent<ScaleBounce>().m_TargetTransforms[ selectionIndex ].gameObject.SetActive(false);
		m_SelectedPanels[selectionIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive( true );

		m_SelectedPanels[selectionIndex].AdvancedSetUp(selectionIndex, c, null, null, OnPlayerUnitHold, null);

		m_SelectedPanels[selectionIndex].m_HeroPower.transform.parent.gameObject.SetActive(true);
		m_SelectedPanels[selectionIndex].Unselect();
		m_SelectedPanels[selectionIndex].m_HeroPower.text = Mathf.RoundToInt(c.displayPower).ToString();

		// In a tournament the level is shown with a flag for whether it has reached the tournament
		// level for that rarity.
		if( m_Tournament != null )
		{
			m_SelectedPanels[selectionIndex].SetLevel( c.rarity, c.level, c.level >= m_Tournament.GetLevelForRarity(c.rarity) );
		}

		UpdateSelectedHeroes();
	}

	/// <summary>
	/// Must run before the screen is used. It sets the mode (tournament when tournament is
	/// non-null), shows the opponent, builds the unit list, then restores the saved slots, so
	/// LoadUnit can find list entries.
	/// </summary>
	public void Initialize( ServerObj_Response opponentData, TournamentEvent tournament = null )
	{
		m_Tournament = tournament;

		// Counts how many placement-match keys the user already holds; fake opponents are used
		// until every one is held, and never in tournaments.
		int numRealMatchesPlayed = 0;
		for( int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; i++ )
		{
			if( BlitzHelper.currentUser.keys.ContainsKey( PvpDB.s_PlacementMatchkeys[ i ] ) )
			{
				numRealMatchesPlayed++;
			}
		}

		bool showFakes = m_Tournament == null && numRealMatchesPlayed < PvpDB.s_PlacementMatchkeys.Length;

		if( showFakes )
		{
			PvpDB.ReplaceEnemiesWithFakes( ref opponentData.oppData, numRealMatchesPlayed );
		}

		SetOpponenent( opponentData );

		// Rerolling is offered only in normal PvP after placement matches.
		m_NewEnemyButtonFrame.SetActive( m_Tournament == null && !showFakes );

		m_DraggableUnitTile.gameObject.SetActive(false);

		m_PlayerName.text = BlitzHelper.currentUser.GetUsername();

		m_PlayerGuild.text = GetPlayerGuildText();
		SetupPlayerGuildFlag();

		if( m_Tournament == null || TournamentEvent.currentState == null )
		{
			m_PlayerTrophyCount.text = BlitzHelper.currentUser.pvpTrophies.ToString();
		}
		else
		{
			m_PlayerTrophyCount.text = TournamentEvent.currentState.personalTrophies.ToString();
		}
		
		if (m_PlayerAvatarContainer)
		{
			PlayerAvatar playerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
			playerAvatar.SetupForLocalUser(true);
		}
		
		string trophyIcon = UI.Util.GetPVPTrophyIcon( m_Tournament!=null );
		m_PlayerTrophies.SetSprite( trophyIcon, false );
		m_OpponentTrophies.SetSprite( trophyIcon, false );

		//Change the tooltip for this UI depending on the mode
		if( m_Tournament == null )
		{
			m_PlayerTrophiesTooltip.SetTooltip( "ArenaTrophy" );
			m_OpponentTrophiesTooltip.SetTooltip( "ArenaTrophy" );
		}
		else
		{
			m_PlayerTrophiesTooltip.SetTooltip( "TournamentTrophies" );
			m_OpponentTrophiesTooltip.SetTooltip( "TournamentTrophies" );
		}

		//Increase defender's power since they don't toss their teams after each match
		m_DefendersBonus = m_Tournament == null ? GSProperties.ByIdAsFloat( "pvp opponent power multiplier" ) : m_Tournament.powerMultiplier;
		m_DefendersBonusPanel.SetActive( m_DefendersBonus > 1.0f );
		m_DefendersBonusText.text = (Mathf.RoundToInt(100f * (m_DefendersBonus - 1f)).ToString() + "%");

		List<UserSideQuest> userSideQuests = SideQuestManager.Instance.GetCachedUserSideQuests();
		InitHeroes(userSideQuests);

		//Load from local
		for( int i=0; i < m_SelectedUnits.Length; ++i )
		{
			m_SelectedUnits[i] = null;
			string unitKeyFormat = (m_Tournament != null) ? REMEMBER_TOURNAMENT_UNIT_KEY : REMEMBER_SELECTED_UNIT_KEY;
			int pvpUnitID = PlayerPrefs.GetInt(string.Format(unitKeyFormat, i), INVALID_ID);

			if( pvpUnitID == INVALID_ID )
			{
				continue;
			}

			Character character = null;
			// A saved id the user no longer owns is skipped, leaving the slot empty.
			if( !BlitzHelper.currentUser.units.TryGetValue( pvpUnitID, out character ) )
			{
				continue;
			}

			if( m_Tournament == null )
			{
				// In PvP the list is keyed by the real unit id, so the saved id is looked up
				// directly.
				MapHeroPanelData panelData = null;

				if ( m_HeroPanelData.TryGetValue( character.unitID, out panelData ) )
				{
					LoadUnit( i, panelData.Character );
				}
			}
			else
			{
				//Since we generate data when we initialize the heroes, that data won't save anything about
				//the pvpUnitID, so we need to go lookup the temp unit in this case.
				foreach( MapHeroPanelData data in m_HeroPanelData.Values )
				{
					if( data.Character.classID == character.classID )
					{
						LoadUnit(i, data.Character );
						break;
					}
				}
			}
		}

		// Slots left empty after restoring get the empty-slot look, which LoadUnit would otherwise
		// have replaced.
		for( int i = 0; i < m_SelectedUnits.Length; ++i )
		{
			if (m_SelectedUnits[i] == null)
			{
				m_SelectedPanels[ i ].m_HeroPower.transform.parent.gameObject.SetActive( false );
				GetComponent<ScaleBounce>().m_TargetTransforms[ i ].gameObject.SetActive( true );
				m_SelectedPanels[ i ].m_CharacterPortrait.m_RarityImage.gameObject.SetActive( false );
				m_SelectedPanels[ i ].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot", false);
				m_SelectedPanels[ i ].UpdatePetDisplay();
			}

			m_SelectedPanels[ i ].Unselect();
		}

		UpdateSelectedHeroes();
		LoadingManager.Instance.DisableInputBlocker();

		if (m_OpponentAvatarContainer)
		{
			PlayerAvatar opponentAvatar = PlayerAvatar.Instantiate(m_OpponentAvatarContainer);
			opponentAvatar.SetupForRemoteUser(m_CachedOppData[0].avatarClassID, m_CachedOppData[0].level, m_CachedOppData[0].vipPoints);
		}

		m_InYourBrawl.SetActive(false);
		// Brawl membership is only checked outside tournaments. With no brawl data the manager's
		// handler may close the versus menu.
		if(m_Tournament == null)
		{
			BrawlManager.Instance.GetBrawl((Brawl brawl) =>
			{
				if(brawl != null)
				{
					m_InYourBrawl.SetActive(brawl != null && brawl.users.Any(x => x.userID == m_CachedOppData[0].userID));
				}
				else
				{
					BrawlManager.Instance.HandleNullBrawlResponse(() => 
					{
						menu_PvpVersusMenu vsMenu = this.GetComponentInParent<menu_PvpVersusMenu>();
						if (vsMenu != null)
						{
							vsMenu.CloseMenu();
						}
					});
				}
			});
		}
	}

	/// <summary>
	/// Converts each opponent's pets with Pet.FromServer and publishes the whole opponent list to
	/// BattleInitData. The first entry is the one displayed and fought. It then rebuilds the enemy
	/// row and the reroll cost.
	/// </summary>
	private void SetOpponenent( ServerObj_Response opponentData )
	{
		foreach( pvpOppData opponent in opponentData.oppData )
		{
			if(opponent.pets != null)
				opponent.pets = opponent.pets.Select(Pet.FromServer).ToList();
		}

		BattleInitData.potentialOpponentsData = opponentData.oppData.ToList();
		m_CachedOppData = opponentData.oppData;
		// An empty name shows the localized unknown-user text instead.
		if( Core.Str.IsEmpty( m_CachedOppData[0].username ) )
		{
			m_OpponentName.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}
		else
		{
			m_OpponentName.text = GameUtil.DecodeNonAsciiString( m_CachedOppData[0].username );
		}

		m_OpponentGuildName.text = GetOpponentGuildText( m_CachedOppData[0] );
		m_OpponentTrophyCount.text = m_CachedOppData[0].numTrophies.ToString();
		SetupOpponentGuildFlag(m_CachedOppData[0]);
		UpdateEnemies();
		UpdateNewOppCost(opponentData.refreshCount);
	}

	/// <summary>
	/// Builds one list entry per owned unit in descending display power: the list is sorted
	/// ascending and walked from the end, so the strongest unit gets index 0.
	/// </summary>
	private void InitHeroes( List<UserSideQuest> userSideQuests )
	{
		m_ScrollBox.Clear();
		int i = 0;

		List<Character> userUnits = BlitzHelper.currentUser.units.Values.OrderBy(x => x.displayPower).ToList();
		for( int t = (userUnits.Count - 1); t >= 0; --t )
		{
			Character c = userUnits[t];
			int unitIndex = c.unitID;
			bool lvCapped = false;
			// In a tournament each unit is swapped for a copy built from static data. Its
			// experience and rank are capped for the rarity, and awakening keys 1 through
			// awakenedLevel are added back, since they are not part of that rebuild.
			if( m_Tournament != null )
			{
				int rankCap = Mathf.Min( m_Tournament.GetRankForRarity(c.rarity), c.rank );
				int levelCap = m_Tournament.GetExpForRarity(c.rarity);
				// lvCapped is true when the real experience meets or passes the cap, e.g. 5000
				// against a cap of 4000, so the copy is built with 4000.
				lvCapped = (c.GetExperience() >= levelCap);
				var gsCharacter =  GSStaticData<GSCharacter>.ByID(c.id);

				//Copy the units and clamp the power to the max the player should have access to for the match
				//Additionally, post-process the awakening powerups as those are separate.
				Character fakeUnit = Character.FromCharacter(gsCharacter, Mathf.Min(c.GetExperience(), levelCap), rankCap, c.unitID);
				for( int j = 1; j <= c.awakenedLevel; ++j )
				{
					fakeUnit.AddUnitKey(AwakenDB.s_AwakenKeys[j], 1);
				}

				c = fakeUnit;
			}

			MapHeroPanelData data = new MapHeroPanelData(i, c, ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
            data.SetupType = MapHeroPanelData.SetupFunction.Advanced;
			m_HeroPanelData.Add(c.unitID, data);
			++i;

			if( m_Tournament != null )
			{
				data.SetPowerOverrides( c.rarity, c.level, lvCapped );
			}

			// Units already in a slot start marked selected, so the filter hides them from the
			// list.
			foreach( Character selectedChar in m_SelectedUnits )
			{
				if( selectedChar != null && selectedChar.unitID == c.unitID )
				{
					data.SetSelected(true);
					break;
				}
			}
		}

		m_ScrollBox.ApplyFilter(ScrollBoxFilter);
		m_ScrollBox.AddItems<MapHeroPanelData>( m_HeroPanelData.Values.ToList(), m_UnitPanelPrefab.gameObject, false);
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0;
	}

	/// <summary>
	/// Syncs the list with the slots: it clears every selected flag, marks the slotted units and
	/// refilters. It then totals the slotted power, enables the fight button once at least
	/// MIN_UNITS are slotted, and shows the fight FX when any PvP-kills event still has daily
	/// actions.
	/// </summary>
	private void UpdateSelectedHeroes()
	{
		foreach( MapHeroPanelData data in m_HeroPanelData.Values )
		{
			data.SetSelected(false);
		}

		foreach( Character selhero in m_SelectedUnits )
		{
			if( selhero != null )
			{
				MapHeroPanelData data = null;
				if( m_HeroPanelData.TryGetValue(selhero.unitID, out data) )
				{
					data.SetSelected(true);
				}
			}
		}

		m_ScrollBox.ApplyFilter(ScrollBoxFilter);

		int totalPower = 0;
		{
			int totalHeroCount = 0;
			for( int i=0; i < m_SelectedUnits.Length; ++i )
			{
				Character c = m_SelectedUnits[i];
				if( c != null )
				{
					// Each unit is rounded before summing, so 1234.6 and 800.4 give 1235 + 800 =
					// 2035, matching the per-slot numbers.
					int unitPower = Mathf.RoundToInt(c.displayPower);
					totalPower += unitPower;
					++ totalHeroCount;
				}
			}

			m_PlayerPowerTotal.text = totalPower.ToString();
			m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);

			bool heroesAreReady = totalHeroCount >= MIN_UNITS;
			m_StartGameButton.enabled = heroesAreReady;
			m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!heroesAreReady);

			//Show an event fx on the fight button for any pvp events that have unused actions.
			if( m_FightButtonEventFX != null )
			{
				m_FightButtonEventFX.SetActive(false);
				if( heroesAreReady )
				{
					List<ProgressionEvent> events = GSSchedule.GetPhaseAll<ProgressionEvent>( ScheduleState.MainPhase );
					for( int i = 0; i < events.Count; i++ )
					{
						bool hasPlaysRemaining = events[i].GetProgress().DailyActions.HasActionsRemaining;
						if( events[i].progressionType == GSProgressionEvent.ProgressionType.pvp_kills ) 
						{ 
							if( events[i].actionButtonHasFX )
							{
								if( hasPlaysRemaining )
								{
									m_FightButtonEventFX.SetActive(true);
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A tap on a list unit fills the first empty slot; if every slot is filled, the tap does
	/// nothing.
	/// </summary>
	private void ButtonUnitSelected( Character c, int unitIndex )
	{
		for( int i=0; i < m_SelectedUnits.Length; ++i )
		{
			Character currentCharacter = m_SelectedUnits[i];
			if( currentCharacter == null )
			{
				LoadUnit(i, c);
				AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
				AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");

				UpdateUnitScrollRect();

				return;
			}
		}
	}

	//Once the small tap delay has waited without cancelling it, commit
	//to the hold event and cancel the tap dragging
	private void OnPlayerUnitHold( Character character, int index )
	{
		m_InTouch = false;
	}

	public void StartBattle()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		//Check if we are already starting a match.  Certain connections in the
		//game will cause this to be loaded more than once, and we only want to start
		//a match once.
		if( m_MatchStarted == true )
		{
			return;
		}

		//Check if all selected units are somehow invalid which can happen
		//if offline for a while in a tournament
		bool hasSelectedUnits = true;
		// The early return below fires only when every slot is null, since finding any slotted
		// unit sets the flag to false.
		for( int i=0; i < m_SelectedUnits.Length; ++i )
		{
			if( m_SelectedUnits[i] != null )
			{
				hasSelectedUnits = false;
				break;
			}
		}

		if( hasSelectedUnits == true )
		{
			return;
		}

		// Set before any request so repeated calls return above; this method never clears it.
		m_MatchStarted = true;

		//Also increase the enemies health and damage based on the defender bonus.
		foreach( Character enemy in m_EnemyUnits )
		{
			// The defender multiplier is applied to the enemy Characters themselves, which are
			// passed to the battle as they are.
			enemy.multiplier = m_DefendersBonus;
		}

		if( m_Tournament == null )
		{
			StartPVP();
		}
		else
		{
			StartTournament();
		}
	}

	/// <summary>
	/// First registers the chosen team as the player's defence: unit ids paired by position with
	/// their rounded powers. It then asks to start a match against the first opponent, and
	/// OnPVPStartMatch handles the reply.
	/// </summary>
	private void StartPVP()
	{
		List<int> opposingHeroGSIDs = new List<int>();
		List<int> selectedHeroGSIDs = new List<int>();
		foreach( Character c in m_SelectedUnits )
		{
			if( c != null )
			{
				selectedHeroGSIDs.Add( c.unitID );
				opposingHeroGSIDs.Add( Mathf.RoundToInt(c.displayPower) );
			}
		}

		ServerManager.Instance.SendMSG_pvpSetPVPDefender( selectedHeroGSIDs, opposingHeroGSIDs );
		pvpOppData oppData = m_CachedOppData[0];
		ServerManager.Instance.SendMSG_pvpStartMatch(oppData.userID, OnPVPStartMatch);
	}

	private void OnPVPStartMatch( ServerObj_Response respObj )
	{
		// A reply without a nonzero pvpID counts as a failure, the same as a null or unsuccessful
		// reply.
		if (respObj == null || respObj.success == false || respObj.pvpID == 0)
		{
			BrawlManager.Instance.HandleNullBrawlResponse();
			return;
		}
		// Stops the battle from starting with no enemies, for example when every opponent unit was
		// skipped in UpdateEnemies.
		if( m_EnemyUnits == null || m_EnemyUnits.Count <= 0 )
		{
			Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
			return;
		}

		List<Character> playerUnits = new List<Character>();
		List<int> selectedHeroGSIDs = new List<int>();
		foreach( Character c in m_SelectedUnits )
		{
			if( c != null )
			{
				playerUnits.Add(c);
				selectedHeroGSIDs.Add( c.unitID );
			}
		}

		pvpOppData oppData = m_CachedOppData[0];
		AnalyticsManager.Instance.DoBattleStart(respObj, null, "pvp", oppData.userID, selectedHeroGSIDs, 0);
		BattleStart.StartMultBattle( playerUnits, m_EnemyUnits, respObj.stealTokenCounts, respObj.pvpID, oppData, false );
	}

	private void StartTournament()
	{
		List<int> defenderIds = new List<int>();

		//Sometimes the tournament end event is called before we switch blitz scenes, which will
		//re-request our tournament state.  This results in our classIDs changing for the current
		//match, so grab the correct ids at this time.
		foreach( Character c in m_SelectedUnits )
		{
			// Slotted units whose class the user no longer owns are left out of the ids sent.
			if( c != null )
			{
				Character actualHero = BlitzHelper.currentUser.GetUnitByClassID( c.classID );
				if( actualHero != null )
				{
					defenderIds.Add( actualHero.unitID );
				}
			}
		}

		pvpOppData oppData = m_CachedOppData[0];
		// The resolved ids are captured in the callback so analytics reports the same ids the
		// server got.
		ServerManager.Instance.SendMSG_tournamentStartMatch( oppData.userID, defenderIds, resp => OnTournamentStart( resp, defenderIds ));
	}

	private void OnTournamentStart(ServerObj_Response respObj, List<int> actualHeroIDs)
	{
		// Any error text or nonzero error code ends here with only a log.
		if( Core.Str.IsEmpty( respObj.error ) == false || respObj.errorCode != 0 )
		{
			//Error on server-side fight
			Debug.LogError("menu_PvpMatchFound.OnTournamentStart() Failed to start match " + respObj.error  + " " + respObj.errorCode);
			return;
		}
		List<Character> playerUnits = new List<Character>();
		foreach( Character c in m_SelectedUnits )
		{
			if( c != null )
			{
				playerUnits.Add(c);
			}
		}

		pvpOppData oppData = m_CachedOppData[0];
		AnalyticsManager.Instance.DoBattleStart( respObj, null, "tournament", oppData.userID, actualHeroIDs, 0 );
		// The battle gets the slotted Characters, which in a tournament are the capped copies from
		// InitHeroes.
		BattleStart.StartTournamentBattle(playerUnits, m_EnemyUnits, respObj.stealTokenCounts, oppData, m_Tournament.mapID );
	}

	private string GetPlayerGuildText()
	{
		var localUser = BlitzHelper.currentUser;
		// A guild counts only when the guild and its info exist and the guild id is nonzero;
		// SetupPlayerGuildFlag uses the same test so the name and flag agree.
		if ( localUser.guild != null && localUser.guild.guildInfo != null && localUser.guild.guildInfo.guildID != 0 )
		{
			return localUser.guild.guildInfo.name;
		}
		else
		{
			return LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
		}
	}

	private void SetupPlayerGuildFlag()
	{
		var localUser = BlitzHelper.currentUser;
		if ( localUser.guild != null && localUser.guild.guildInfo != null && localUser.guild.guildInfo.guildID != 0 )
		{
			string flagPath = VillageManager.Instance.GetGuildFlag( localUser.guild.guildInfo.flag );
			m_PlayerGuildFlag.SetSprite( flagPath, false );
			m_PlayerGuildFlag.gameObject.SetActive(true);
			m_PlayerNoGuildIcon.SetActive( false );
		}
		else
		{
			m_PlayerGuildFlag.gameObject.SetActive(false);
			m_PlayerNoGuildIcon.SetActive( true );
		}
	}

	private string GetOpponentGuildText(pvpOppData opponent)
	{
		// The name also has to be non-empty, while SetupOpponentGuildFlag checks only the id, so
		// an unnamed guild shows its flag with the no-guild text.
		if( opponent.guildID != 0 && string.IsNullOrEmpty(opponent.guildName) == false )
		{
			return opponent.guildName;
		}
		else
		{
			return LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
		}
	}

	private void SetupOpponentGuildFlag( pvpOppData opponent )
	{
		if( opponent.guildID != 0 )
		{
			string flagPath = VillageManager.Instance.GetGuildFlag( opponent.guildFlag );
			m_OpponentGuildFlag.SetSprite( flagPath, false );
			m_OpponentGuildFlag.gameObject.SetActive(true);
			m_OpponentNoGuildIcon.SetActive( false );
		}
		else
		{
			m_OpponentGuildFlag.gameObject.SetActive(false);
			m_OpponentNoGuildIcon.SetActive( true );
		}
	}

	private void OnInfoButtonClicked()
	{
		m_PropertyTooltipZoop.ZoopEvent(true);
	}

	/// <summary>
	/// The list shows an entry only when it is a MapHeroPanelData that is not selected, which hides
	/// slotted and held units.
	/// </summary>
	private bool ScrollBoxFilter( ScrollBox2DataSource dataSource )
	{
		MapHeroPanelData data = dataSource as MapHeroPanelData;
		if( data == null )
		{
			return false;
		}

		return (data.Selected == false);
	}

	/// <summary>
	/// Refreshes the pet display of the first slot whose unit id matches the activated pet.
	/// </summary>
	private void OnPetActivated(Pet pet, string source)
	{
		for( int i=0; i < m_SelectedPanels.Length; ++i)
		{
			Character character = m_SelectedPanels[i].GetCharacter();
			if (character != null && pet.unitID == character.unitID)
			{
				m_SelectedPanels[i].UpdatePetDisplay();
				break;
			}
		}
	}

    /// <summary>
    /// Shows the village top bar when the village manager exists.
    /// </summary>
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true);
        }
    }
}
