/*
 * Drives the battle screen's UI. Awake registers the static instance and clones four overhead
 * character panels per side, and while the object is enabled it listens for turn-order updates and
 * skill picks. Each turn update binds characters to boss, titan or per-team-index panels. It then
 * sorts those panels by camera distance and shifts their world offsets to clear screen overlap and
 * the top edge. Picking a skill chooses a default target and either confirms it on a repeat tap or
 * previews it through SetTarget. Coroutines run the wave, round and error banners, and Update
 * refreshes draft-dungeon progress text about once per unscaled second.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Core;
using DB;
using UI;
using I2.Loc;


public partial class BattleUIManager : MonoBehaviour
{
	/// <summary>
	/// Seconds used by every fade here: the battle UI, the options menu and the combat UI.
	/// </summary>
	private static readonly float FADE_DURATION = 0.25f;
	/// <summary>
	/// Extra screen-space gap added on top of each measured overlap, so corrected overhead panels
	/// end up a little apart instead of edge to edge.
	/// </summary>
	private static readonly float OVERHEADPANEL_OVERLAP_BUFFER = 3f;

	public BattleManager bm;

	/// <summary>
	/// Raised only through CallBattleComplete; OnDestroy sets it to null, dropping every subscriber
	/// at once.
	/// </summary>
	public static event battleComplete onBattleComplete;

	public bool BattleOverResponseReceived { get; private set; }

	/// <summary>
	/// Returns whatever Awake registered, which is null again after OnDestroy or ClearInstance.
	/// </summary>
	public static BattleUIManager Instance()
	{
		return s_Singleton;
	}

	public static void ClearInstance(){
		s_Singleton = null;
	}

	/// <summary>
	/// Input is blocked on the tint's canvas group right away so nothing can be tapped mid-fade,
	/// and the whole object is deactivated only from the fade-out completion callback.
	/// </summary>
	public void FadeOutBattleUI()
	{
		TimeScaleManager.Get().UnPause();
		battleUITint.CanvasGroup.interactable = false;
		battleUITint.StartFadeOut(FADE_DURATION, delegate() {
			gameObject.SetActive( false );
		});
	}

	public void FadeOutBattleOptions()
	{
		// The menu is deactivated inside the completion callback, so it stays visible for the full
		// fade.
		battleOptionsMenu.m_Tintable.StartFadeOut(FADE_DURATION, delegate() {
			battleOptionsMenu.gameObject.SetActive(false);
		});
	}

	public void FadeInBattleOptions()
	{
		// Activated before the fade starts, because the fade runs on this object.
		battleOptionsMenu.gameObject.SetActive( true );
		battleOptionsMenu.m_Tintable.StartFadeIn(FADE_DURATION);
	}

	private void OnEnable()
	{
		// The two event subscriptions below are undone in OnDisable; this watch call has no
		// counterpart there.
		QuestManager.Instance.WatchBattle();
		CharTurnManager.onCharTurnUpdate += charTurnUpdate;
		skillSelectionPanel.onSkillSelected += skillSelected;
	}

    /// <summary>
    /// Coroutine that holds the caller until the rule tooltip is closed, then yields one extra
    /// frame before finishing.
    /// </summary>
    public IEnumerator DisplayMapRule( GSMap map )
	{
		mapRulePanel.OpenTooltip( map.m_RuleTooltipID );
		while( mapRulePanel.IsOpen() )
			yield return null;
		yield return null;
	}

	private void OnDisable()
	{
		CharTurnManager.onCharTurnUpdate -= charTurnUpdate;
		skillSelectionPanel.onSkillSelected -= skillSelected;
	}

	/// <summary>
	/// The source templates are deactivated before cloning, so each clone starts inactive and
	/// AddCharacterUIHandlers must activate it; the templates themselves never show.
	/// </summary>
	void Awake()
	{
		s_Singleton = this;

		skillSelectionPanel.hide();
		hideBottomBar();

		bossCharacterUIHandler.gameObject.SetActive( false );
		titanCharacterUIHandler.gameObject.SetActive( false );
		playerCharacterUIHandlerSource.gameObject.SetActive( false );
		opponentCharacterUIHandlerSource.gameObject.SetActive( false );
		AddCharacterUIHandlers( playerCharacterUIHandlerSource, playerCharacterUIHandlers, 4 );
		AddCharacterUIHandlers( opponentCharacterUIHandlerSource, opponentCharacterUIHandlers, 4 );
	}

	private void OnDestroy()
	{
		onBattleComplete = null;
		s_Singleton = null;
	}

	void Start()
	{
		damageCounter.Initialize();

		// The PvP header is filled only when a PvP ID is set; otherwise it is hidden.
		if (PvpEnemyInfo != null)
		{
			if (BattleInitData.pvpID != 0)
			{
                    PvpEnemyInfo.SetActive(true);
                    PvpEnemyLevel.text = BattleInitData.pvpOpponentData.level.ToString();

				if (m_PvpEnemyAvatar != null){
					// When the opponent record is the current user, the player's own avatar is
					// shown; any other opponent gets an avatar chosen by class ID.
					if( BattleInitData.pvpOpponentData.userID == BlitzHelper.currentUser.ID )
					{//player pvp
						UI.Util.SetPlayerAvatarSprite( m_PvpEnemyAvatar );
					}
					else
					{//ghost pvp
						UI.Util.SetAvatarSprite(m_PvpEnemyAvatar, BattleInitData.pvpOpponentData.avatarClassID);
					}

				}

					// An empty stored name falls back to the localized unknown-user text; any
					// other name is decoded before display.
					if( BattleInitData.pvpOpponentData.username != String.Empty )
					{
						PvpEnemyName.text = GameUtil.DecodeNonAsciiString( BattleInitData.pvpOpponentData.username );
					}
					else
					{
						PvpEnemyName.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
					}



				PvpEnemyTrophies.text = Core.Util.FormatNumber(BattleInitData.pvpOpponentData.numTrophies).ToString();
			}
			else
			{
				PvpEnemyInfo.SetActive(false);
			}
		}
	}

	/// <summary>
	/// During PvP the trophy icon is switched to the tournament or regular variant before the wave
	/// and round numbers are forwarded to the options menu.
	/// </summary>
	public void updateProgressText( int currentWave, int currentRound )
	{
		if (BattleInitData.isPvP)
		{
			PvpEnemyTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(BattleInitData.isTournament), false);
		}
		battleOptionsMenu.UpdateProgressText( currentWave, currentRound );
	}

	//When the user clicks away from the skills menu, we should close all tooltips
	public void TappedOutside()
	{
		skillSelectionPanel.dismissTooltip();
	}

	public void ShowCombatInfoError( string message )
	{
		combatInfoError.text = message;
		combatInfoError.GetComponent<CanvasRenderer>().SetAlpha( 1f );
		// A running animation is stopped, its zoop halted and the label deactivated before a new
		// run starts, so repeated errors restart the sequence instead of stacking coroutines that
		// would fight over the alpha.
		if( combatInfoErrorAnimationCoroutine != null )
		{
			StopCoroutine( combatInfoErrorAnimationCoroutine );
			combatInfoErrorAnimationCoroutine = null;
			if( combatInfoError.GetComponent<ZoopAnimation>().IsZooping() )
				ZoopAnimation.StopZooping( combatInfoError.gameObject );
			combatInfoError.gameObject.SetActive( false );
		}
		combatInfoErrorAnimationCoroutine = StartCoroutine( CombatInfoErrorAnimation() );
	}

	/// <summary>
	/// Sequence: full alpha, zoop until done, hold for 2 seconds, fade linearly over 0.5 seconds,
	/// then deactivate. Example: 0.2 seconds into the fade, alpha = (0.5 - 0.2) / 0.5 = 0.6.
	/// Mathf.Max clamps alpha at 0, which ends the loop.
	/// </summary>
	public IEnumerator CombatInfoErrorAnimation()
	{
		SetCombatInfoErrorAlpha( 1f );
		ZoopAnimation.StartZoop( combatInfoError.gameObject );
		while( combatInfoError.GetComponent<ZoopAnimation>().IsZooping() )
			yield return null;

		yield return new WaitForSeconds( 2f );

		float fadeDuration = 0.5f;
		float alpha = 1f;
		float fadeEnd = Time.time + fadeDuration;
		while( alpha > 0f )
		{
			alpha = Mathf.Max( 0f, ( fadeEnd - Time.time ) / fadeDuration );
			SetCombatInfoErrorAlpha( alpha );
			yield return null;
		}

		combatInfoError.gameObject.SetActive( false );
	}

	/// <summary>
	/// Outline and shadow follow the text at half its alpha; text alpha 0.6 gives them 0.3.
	/// </summary>
	public void SetCombatInfoErrorAlpha( float alpha )
	{
		combatInfoError.GetComponent<CanvasRenderer>().SetAlpha( alpha );
		Color outlineColor = combatInfoError.GetComponent<Outline>().effectColor;
		outlineColor.a = alpha * 0.5f;
		combatInfoError.GetComponent<Outline>().effectColor = outlineColor;
		Color shadowColor = combatInfoError.GetComponent<Shadow>().effectColor;
		shadowColor.a = alpha * 0.5f;
		combatInfoError.GetComponent<Shadow>().effectColor = shadowColor;
	}

	/// <summary>
	/// Unbinds characters from every overhead panel, resets the base time scale to 1, clears the
	/// battle-over data and removes the saved battle-start flag if it exists.
	/// </summary>
	public void BattleCleanUp()
	{
		bossCharacterUIHandler.ClearBattleCharacter();
		titanCharacterUIHandler.ClearBattleCharacter();
		for( int i = 0; i < allCharacterUIHandlers.Count; i++ )
			allCharacterUIHandlers[i].ClearBattleCharacter();

		TimeScaleManager.SetBaseTimeScale(1.0f);

        BattleOverData.Clear();

		if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved")){
			PlayerPrefs.DeleteKey("BattleStartAuthenticationSaved");
		}
	}

	public static void CallBattleComplete( bool playerWin, QuestDB.BattleType battleType, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int battleZoneID = 0 )
	{
		// Null when no one has subscribed, so the check avoids invoking a null delegate.
		if (onBattleComplete != null)
			onBattleComplete(playerWin, battleType, usedHeroes, defeatedEnemies, battleZoneID);
	}

	public void OpenNote( GSInvasionEventNotes note, InvasionEvent invasionEvent )
	{
		m_NotePanel.OpenNote( note, invasionEvent );
	}

	void charTurnUpdate (List<BattleCharacter> turnOrder)
	{
		UpdateOverheadPanels(turnOrder, true);
	}

	void UpdateOverheadPanels( List<BattleCharacter> turnOrder, bool isTurnStart = false)
	{
		//show all
		showAllOverheadPanels();

		//update the battle character for the overhead wrappers
		bool isBossOrTitan = false;
		// Null entries in the turn order are skipped. The titan check comes before the boss check,
		// so a character flagged as both uses the titan panel.
		foreach (BattleCharacter character in turnOrder)
		{
			if( character == null )
				continue;
			
			if (character.character.isGuildTitan)
			{
				//titan turn
				titanCharacterUIHandler.gameObject.SetActive( true );
				titanCharacterUIHandler.SetBattleCharacter(character);
				isBossOrTitan = true;

			}
			else if (character.character.isBoss)
			{
				//boss turn
				bossCharacterUIHandler.gameObject.SetActive( true );
				bossCharacterUIHandler.SetBattleCharacter( character );
				isBossOrTitan = true;
			}
			else
			{
				//normal character turn
				DMCharacterUIHandler characterUIHandler = FindCharacterUIHandler( character );

				characterUIHandler.SetBattleCharacter( character );
			}
		}

		//hide progress panel for boss or titan
		if (!isBossOrTitan)
			battleOptionsMenu.SetProgressPanelActive( true );
		else
			battleOptionsMenu.SetProgressPanelActive( false );

		CorrectOverheadPanelOverlap( allCharacterUIHandlers );

		//if we have a target, remove the target cursor until the new character is selected
		if( target != null )
		{
			bottomPanel.Deselect();
		}
	}

	/// <summary>
	/// Stores the target and, for non-ally skills, records the skill manager's current target as
	/// the last enemy target; skillSelected sets that target before calling here. It then resets
	/// preview and bonus-damage state on every panel, boss and titan included. Bonus effects are
	/// re-applied only on possible targets, and the skill preview runs last.
	/// </summary>
	public void SetTarget(BattleCharacter targetedCharacter, bool userInitiated = false)
	{
		target = targetedCharacter;
		BattleCharacter activeCaster = bm.characterTurnManager.activeCharacter;
		Skill skill = activeCaster.selectedSkill;

		if (skill.targetType != SkillTargetType.Allies && skill.targetType != SkillTargetType.AlliesExclusive)
		{
			lastEnemyTarget = BattleManager.Instance().skillManager.m_TargetedCharacter;
		}

		List<BattleCharacter> possibleTargets = bm.setupTargetIndicators( activeCaster.character, skill );

		// The bottom panel mirrors the selection only while the player is picking a skill.
		if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION)
			bottomPanel.Select(targetedCharacter);

		for( int i = 0; i < allCharacterUIHandlers.Count; i++ )
		{
			allCharacterUIHandlers[i].ClearBonusDamageEffects();
			allCharacterUIHandlers[i].StartNewPreview();
		}

		bossCharacterUIHandler.StartNewPreview();
		bossCharacterUIHandler.ClearBonusDamageEffects();
		titanCharacterUIHandler.StartNewPreview();
		titanCharacterUIHandler.ClearBonusDamageEffects();
		for (int i = 0; i < possibleTargets.Count; i++)
		{
			if (skill.doesIndirectDamage)
			{
				float damageModifierAfterAffinity = 1.0f;
				// The caster's affinity modifier against this target is shown on the target's own
				// current panel.
				damageModifierAfterAffinity = activeCaster.character.GetAffinityDamageModifier( possibleTargets[i].character );
				possibleTargets[i].currentUIHandler.ShowBonusDamageEffect(damageModifierAfterAffinity);
			}
		}

		skill.PreviewSkill( possibleTargets, target );
	}

	/// <summary>
	/// Tops the list up to countNeeded clones. If the list already holds that many, count is zero
	/// or negative and nothing is added. Example: 4 handlers and countNeeded 6 gives two clones.
	/// Each clone is also added to allCharacterUIHandlers, so the preview, hide and overlap loops
	/// reach it.
	/// </summary>
	public void AddCharacterUIHandlers( DMCharacterUIHandler source, List<DMCharacterUIHandler> list, int countNeeded )
	{
		int count = countNeeded - list.Count;
		for( int i = 0; i < count; i++ )
		{
			DMCharacterUIHandler newHandler = Instantiate( source );
			// Clones become siblings of the template, under the same parent.
			newHandler.transform.SetParent( source.transform.parent );
			newHandler.gameObject.SetActive( true );
			newHandler.Initialize();
			list.Add( newHandler );
			allCharacterUIHandlers.Add( newHandler );
		}
	}

	/// <summary>
	/// Titans and bosses share one panel each. Other characters index their side's list by team
	/// index, and the list grows on demand when the index is past its end.
	/// </summary>
	public DMCharacterUIHandler FindCharacterUIHandler( BattleCharacter battleCharacter )
	{
		if( battleCharacter.character.isGuildTitan )
		{
			return titanCharacterUIHandler;
		}
		else if( battleCharacter.character.isBoss )
		{
			return bossCharacterUIHandler;
		}
		else if( battleCharacter.isHeroTeam )
		{
			if( battleCharacter.teamIndex >= playerCharacterUIHandlers.Count )
				AddCharacterUIHandlers( playerCharacterUIHandlerSource, playerCharacterUIHandlers, (int)battleCharacter.teamIndex + 1 );
			return playerCharacterUIHandlers[(int)battleCharacter.teamIndex];
		}
		else
		{
			if( battleCharacter.teamIndex >= opponentCharacterUIHandlers.Count )
				AddCharacterUIHandlers( opponentCharacterUIHandlerSource, opponentCharacterUIHandlers, (int)battleCharacter.teamIndex + 1 );
			return opponentCharacterUIHandlers[(int)battleCharacter.teamIndex];
		}
	}

	//primitive function for shifting an overhead panel in either the up or down direction,
	//should be used in combination with other sorting and repositioning code
	private void AdjustOverheadOffset( BattleChar battleChar, Vector2 center, float screenYOffset, bool adjustUpwards )
	{
		Ray rayCenter = Camera.main.ScreenPointToRay( center );
		Vector2 shiftDirection = adjustUpwards ? Vector2.up * screenYOffset : Vector2.down * screenYOffset;
		Ray rayShifted = Camera.main.ScreenPointToRay( center + shiftDirection );

		// Zeroing y keeps the plane's normal horizontal, so the plane stays upright and a screen
		// shift maps to a pure height change.
		Vector3 flatLookVector = Camera.main.transform.position - battleChar.transform.position; flatLookVector.y = 0f;
		Plane characterHorzPlane = new Plane( flatLookVector.normalized, battleChar.transform.position );

		float rayCenterDistance;
		if( !characterHorzPlane.Raycast( rayCenter, out rayCenterDistance ) )
		{
		}
		float rayShiftedDistance;
		if( !characterHorzPlane.Raycast( rayShifted, out rayShiftedDistance ) )
		{
		}
		Vector3 intersectionCenter = rayCenter.GetPoint( rayCenterDistance );
		Vector3 intersectionOffset = rayShifted.GetPoint( rayShiftedDistance );

		battleChar.overheadOffset += intersectionOffset.y - intersectionCenter.y;
	}

	/// <summary>
	/// A panel sorts first when its character is nearer the camera; equal distances do not sort
	/// before.
	/// </summary>
	private bool SortsBefore( DMCharacterUIHandler panel, DMCharacterUIHandler otherPanel )
	{
		return Vector3.Distance( panel.GetBattleCharacter().transform.position, Camera.main.transform.position ) <
			   Vector3.Distance( otherPanel.GetBattleCharacter().transform.position, Camera.main.transform.position );
	}

	/// <summary>
	/// In upward mode panels are walked nearest-first, and in downward mode farthest-first. Each
	/// panel is compared only with panels already walked in this pass. Every walked panel is moved
	/// to first sibling, so later-walked panels render behind earlier ones.
	/// </summary>
	private void CorrectOverlap( List<DMCharacterUIHandler> panels, bool repositionUpwards )
	{
		for( int a = 0; a < panels.Count; a++ )
		{
			int panelIndex = repositionUpwards ? a : panels.Count - 1 - a;
			panels[panelIndex].SetAsFirstSibling();
			Rect panelBounds = panels[panelIndex].CalculateBounds();

			bool hasOverlap = false;
			for( int b = 0; b < a; b++ )
			{
				int overlapIndex = repositionUpwards ? b : panels.Count - 1 - b;
				Rect overlapBounds = panels[overlapIndex].GetBounds();
				if( panelBounds.Overlaps( overlapBounds ) )
				{
					hasOverlap = true;
					if( repositionUpwards )
					{
						// Example: this panel's yMin is 100 and the other's yMax is 120, so it
						// moves up 20 + 3 = 23.
						float screenYOffset = overlapBounds.yMax - panelBounds.yMin;
						screenYOffset += OVERHEADPANEL_OVERLAP_BUFFER; //keep a gap between panels
						AdjustOverheadOffset( panels[panelIndex].GetBattleCharacter().battleChar, panelBounds.center, screenYOffset, true );
						panelBounds.center += Vector2.up * screenYOffset;
					}
					else
					{
						float screenYOffset = panelBounds.yMax - overlapBounds.yMin;
						screenYOffset += OVERHEADPANEL_OVERLAP_BUFFER; //keep a gap between panels
						AdjustOverheadOffset( panels[panelIndex].GetBattleCharacter().battleChar, panelBounds.center, screenYOffset, false );
						panelBounds.center -= Vector2.up * screenYOffset;
					}
					// Restarts the inner scan from 0 after the loop increment, because the move
					// may have created a new overlap with a panel already checked.
					b = -1;
				}
			}
			// Only moved panels are repositioned from their new offset and have their bounds
			// recalculated.
			if( hasOverlap )
			{
				panels[panelIndex].PositionUI();
				panels[panelIndex].CalculateBounds();
			}
		}
	}

	private void CorrectOffScreen( List<DMCharacterUIHandler> panels )
	{
		CanvasScaler canvasScaler = GetComponentInChildren<CanvasScaler>(true);

        // The property is in reference-resolution units and is scaled to screen pixels. Example:
        // 80 with a 1080 reference height on a 2160-pixel screen gives 160, so panels must stay
        // below y = 2000.
        float bufferTop = GSProperties.ByIdAsFloat("battle screen top buffer") / canvasScaler.referenceResolution.y * Screen.height;

		float offScreenY = Screen.height - bufferTop;

		for( int a = 0; a < panels.Count; a++ )
		{
			BattleCharacter battleCharacter = panels[a].GetBattleCharacter();
			BattleChar battleChar = battleCharacter.battleChar;
			panels[a].SetAsFirstSibling();
			Rect panelBounds = panels[a].CalculateBounds();
			// A panel whose top passes the limit is moved down by exactly the excess, with no gap
			// buffer; a top at 2050 moves down 50.
			if( panelBounds.yMax > offScreenY )
			{
				float screenYOffset = panelBounds.yMax - offScreenY;
				AdjustOverheadOffset( battleChar, panelBounds.center, screenYOffset, false );
				panelBounds.center -= Vector2.up * screenYOffset;
				panels[a].PositionUI();
			}
		}
	}

	private void CorrectOverheadPanelOverlap( List<DMCharacterUIHandler> panels )
	{
		//first sort all characters so that they are from closest to furthest from camera
		List<DMCharacterUIHandler> sortedPanels = new List<DMCharacterUIHandler>(subMenu_HeroPicker.MAX_UNITS);

		for( int i = 0; i < panels.Count; i++ )
		{
			if (!panels[i].IsInUse())
				continue;

			// Each panel is positioned before sorting so the bounds used later reflect its current
			// offset.
			panels[i].PositionUI();
			bool inserted = false;
			// Insertion sort places each in-use panel before the first farther panel, giving a
			// nearest-first order.
			for( int j = 0; j < sortedPanels.Count; j++ )
			{
				if( SortsBefore( panels[i], sortedPanels[j] ) )
				{
					inserted = true;
					sortedPanels.Insert( j, panels[i] );
					break;
				}
			}
			if( !inserted )
				sortedPanels.Add( panels[i] );
		}
			
		//check for overlap, preferably moving overlapping panels upwards
		CorrectOverlap( sortedPanels, true );
		CorrectOffScreen( sortedPanels );
		CorrectOverlap( sortedPanels, false ); //correct overlap again in case an off screen repositioning caused overlap
	}

	// this exists for easier selection of skills in tutorials
	public void tutorialSkillSelect( int skillIndex )
	{
		// Passing true lets a repeated index confirm the skill, just like a second user tap.
		skillSelected( skillIndex, true );
	}

	private void skillSelected( int skillIndex, bool userInitiated )
	{
        // While the tutorial blocks skill selection, every pick is ignored, including tutorial
        // ones.
        if(IntroTutorialManager.blockSkillSelection)
        {
            return;
        }
        
		BattleCharacter selectingCaster = bm.characterTurnManager.activeCharacter;

		if( skillIndex < 0 || skillIndex >= selectingCaster.activeSkills.Count )
		{
			Debug.LogError( Str.Build( "BattleUIManager.skillSelected: Selected skill ", skillIndex.ToString(), " index out of range." ) );
			return;
		}

		// True only for a user tap on the skill that is already selected, which confirms it
		// instead of re-previewing.
		bool continueSelection = userInitiated && ( selectingCaster.selectedSkill == selectingCaster.activeSkills[skillIndex] );

		selectingCaster.selectedSkill = selectingCaster.activeSkills[skillIndex];
		Skill selectedSkill = bm.characterTurnManager.activeCharacter.activeSkills[skillIndex];

		//get possible targets, and determine correct target to get focus
		List<BattleCharacter> possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(
			SkillTargetManager.GetAllPossibleTargets(
				bm.characterTurnManager.activeCharacter,
				bm.characterTurnManager.activeCharacter.selectedSkill
			)
		);
		// The current target is kept if it is still a possible target for the new skill, matched
		// by unit ID. Otherwise a default is chosen in order: ally rule, last enemy target, best
		// damage, then random.
		if(	!BattleManager.Instance().skillManager.m_TargetedCharacter
			|| !possibleTargets.Any(x=>x.character.unitID == BattleManager.Instance().skillManager.m_TargetedCharacter.character.unitID))
		{
			// Only plain Allies takes this branch. With no possible targets, or when the caster is
			// one of them, the caster is targeted; otherwise the first possible target is.
			if( selectedSkill.targetType == SkillTargetType.Allies )
			{
				if( possibleTargets.Any( x => x == selectingCaster ) || possibleTargets.Count == 0 )
					BattleManager.Instance().skillManager.m_TargetedCharacter = selectingCaster; //keep currently selected character as the one selected for new skill
				else
					BattleManager.Instance().skillManager.m_TargetedCharacter = possibleTargets.First();
			}
			else if( lastEnemyTarget != null && possibleTargets.Any( x => x.character.unitID == lastEnemyTarget.character.unitID ) )
			{
				BattleManager.Instance().skillManager.m_TargetedCharacter = lastEnemyTarget;
			}
			else if( possibleTargets.Count > 0 )
			{
				if( selectedSkill.doesIndirectDamage )
				{
					// Targets are scored by total preview damage, and a killing blow is scored as
					// hp × (1 + bonus). Example: bonus 0.5, target A hp 100 with preview 130
					// scores 150; target B hp 300 with preview 140 scores 140, so A wins. A strict
					// comparison keeps the earlier target on ties, and the first target stays
					// chosen if every score is 0.
					float maxDamage = 0.0f;
					BattleCharacter defaultTarget = possibleTargets[0];
					foreach( BattleCharacter character in possibleTargets )
					{
						List<Effect> newEffects = selectedSkill.SpawnEffects( selectingCaster, character );
						float totalDamage = newEffects.Sum( x => x.damagePreviewWithoutSequence );

						if( totalDamage >= character.character.hp )
						{
							totalDamage = character.character.hp * ( 1.0f + GSProperties.ByIdAsFloat( "kill shot default target bonus" ) );
						}

						if( totalDamage > maxDamage )
						{
							maxDamage = totalDamage;
							defaultTarget = character;
						}
					}
					BattleManager.Instance().skillManager.m_TargetedCharacter = defaultTarget;
				}
				else
				{
					// The integer Random.Range excludes its upper bound, so any index in the list
					// can be picked.
					BattleManager.Instance().skillManager.m_TargetedCharacter = possibleTargets[UnityEngine.Random.Range( 0, possibleTargets.Count )];
				}
			}
		}

		if( continueSelection )
		{
			// On a confirming tap, an empty target list or a missing target shows the no-targets
			// error; otherwise the target is clicked as if chosen directly.
			if( possibleTargets.Count == 0 || BattleManager.Instance().skillManager.m_TargetedCharacter == null )
			{
				BattleUIManager.Instance().ShowCombatInfoError( ScriptLocalization.TXT_SCRIPTS_CombatInfo_NoPossibleTargets );
			}
			else
			{
				BattleManager.Instance().charClicked( BattleManager.Instance().skillManager.m_TargetedCharacter ); // select that skill
			}
		}
		else
		{
			SetTarget( BattleManager.Instance().skillManager.m_TargetedCharacter, userInitiated );
		}
	}

	public void initSkillMenu( List<Skill> data, Character character )
	{
		skillSelectionPanel.init(data);
	}

	public void hideSkillMenu()
	{
		skillSelectionPanel.hide();
		for( int i = 0; i < allCharacterUIHandlers.Count; i++ )
		{
			allCharacterUIHandlers[i].EndPreview();
			allCharacterUIHandlers[i].ClearBonusDamageEffects();
		}
		bossCharacterUIHandler.EndPreview();
		bossCharacterUIHandler.ClearBonusDamageEffects();
		titanCharacterUIHandler.EndPreview();
		titanCharacterUIHandler.ClearBonusDamageEffects();
	}

	public void minimizeOverheadPanels()
	{
	}

	public void showBottomBar()
	{
		// Shows the bar only when a character is bound. clearBottomBar also unbinds it, while
		// hideBottomBar keeps the binding so the bar can be shown again.
		if (bottomPanel.battleCharacter != null)
			bottomPanel.mainPanel.gameObject.SetActive( true );
	}

	public void clearBottomBar()
	{
		bottomPanel.mainPanel.gameObject.SetActive( false );
		bottomPanel.battleCharacter = null;
	}

	public void hideBottomBar()
	{
		bottomPanel.mainPanel.gameObject.SetActive( false );
	}

	public void showAllOverheadPanels()
	{
		for (int i = 0; i < allCharacterUIHandlers.Count; i++)
			allCharacterUIHandlers [i].m_Hide = false;
		bossCharacterUIHandler.m_Hide = false;
		titanCharacterUIHandler.m_Hide = false;
	}

	public void hideAllOverheadPanels()
	{
		for (int i = 0; i < allCharacterUIHandlers.Count; i++)
			allCharacterUIHandlers [i].m_Hide = true;
		bossCharacterUIHandler.m_Hide = true;
		titanCharacterUIHandler.m_Hide = true;
	}

	public void FadeOutCombatUI(UnityEngine.Events.UnityAction onFadedOut = null)
	{
		// The tint object is deactivated before the optional caller callback runs.
		UnityEngine.Events.UnityAction FadeOutComplete =
			delegate() {
				combatUITint.gameObject.SetActive(false);
				if (onFadedOut != null)
					onFadedOut();
			};
		combatUITint.StartFadeOut(FADE_DURATION, FadeOutComplete);
	}

	public IEnumerator ShowRoundIndicator(string areaName, string levelName, int roundNumber, int roundLimit)
	{
		waveIndicatorPanel.ShowRoundMessage(areaName, levelName, roundNumber, roundLimit);
		waveIndicatorPanel.gameObject.SetActive( true );

		// Waits until both the wave panel and the event banner have finished their sequences.
		while (waveIndicatorPanel.sequence.IsPlaying() || eventBannerPanel.sequence.IsPlaying())
		{
			yield return null;
		}
	}

	public IEnumerator ShowWaveIndicator(string areaName, string levelName, int wave, int maxWaves)
	{
		currentWave = wave;

		if (!IntroTutorialManager.isIntroBattle)
		{
			// The banner list is checked with wave - 1, so wave 3 matches entry 2. An event banner
			// takes precedence over a round-limit message, which takes precedence over the plain
			// wave message.
			if (BattleInitData.eventBannerWaves.Contains(wave-1))
			{
				eventBannerPanel.ShowEventBanner(BattleInitData.eventID);
				eventBannerPanel.gameObject.SetActive(true);
			}
			else if (BattleInitData.map.HasRoundLimit())
			{
				waveIndicatorPanel.ShowRoundMessage(areaName, levelName, wave, BattleInitData.map.m_RoundLimit);
				waveIndicatorPanel.gameObject.SetActive(true);
			}
			else
			{
				waveIndicatorPanel.ShowWaveMessage(areaName, levelName, wave, maxWaves);
				waveIndicatorPanel.gameObject.SetActive(true);
			}

			//wait until all are completed
			while (waveIndicatorPanel.sequence.IsPlaying() || eventBannerPanel.sequence.IsPlaying())
			{
				yield return null;
			}
		}
		else
		{
			// The intro battle shows no banner and only waits a fixed 0.6 seconds.
			yield return new WaitForSeconds(0.6f);
		}
	}
	
	public void ShowSkillActivation( GSSkill skill )
	{
		skillActivationPanel.ShowSkill( skill );
	}

	public void EnableBlackBackground( bool b )
	{
		pauseBackground.enabled = b;
	}

	private void Update()
	{
		if (BattleInitData.isDraftDungeon)
		{
			// Counts down in unscaled time, so the text keeps refreshing while the game is paused
			// or sped up.
			m_DDTextUpdateTimer -= Time.unscaledDeltaTime;
			if (m_DDTextUpdateTimer < 0.0f)
			{
				m_DDTextUpdateTimer = 1;
				StringBuilder progressTextBuilder = new StringBuilder();
				// Below 600 the floored timer is prepended in color with zero-padded units; the
				// floor name is always appended.
				if (Singleton<DraftDungeonManager>.Instance.GetTimer() < 600)
				{
					progressTextBuilder.Append("<color=#FFA8A8FF>");
					progressTextBuilder.Append(TimeStringConverter.SecToString(Mathf.FloorToInt(Singleton<DraftDungeonManager>.Instance.GetTimer())
							, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros));
					progressTextBuilder.Append("</color>   ");
				}
				progressTextBuilder.Append(LocUtil.Localize(Singleton<DraftDungeonManager>.Instance.GetCurrentFloor().floorName));
				battleOptionsMenu.SetProgressText(progressTextBuilder.ToString());
			}
		}
	}
}
