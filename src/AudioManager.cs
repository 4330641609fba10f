/*
 * Drives the game's audio through MasterAudio and a Unity AudioMixer, and survives scene loads as
 * one instance. Callers report game states with a parameter through SetGameState. That choice of
 * mixer snapshot, looping music, ambience and voice-over is held in m_music, m_ambience and
 * m_voiceover. Update re-triggers village music and follows the game time scale to set mixer pitch
 * and volume. Sound names may start with '!', in which case ResolveSound picks a variant from the
 * current music, including its playback position. Character sound groups are loaded and unloaded
 * with reference counts, and SFX and music levels are kept in PlayerPrefs and pushed into the
 * mixer.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine.Audio;
using Core;

public partial class AudioManager : Singleton<AudioManager> 
{
	//---INTERFACE--------------------------
	static AudioManager m_instance = null;
	/// <summary>
	/// A second instance destroys its own GameObject and stops. When MasterAudio is absent,
	/// m_isInitialized stays false, so SetGameState, PlaySound, LoadSoundGroup and the other
	/// methods that check it do nothing.
	/// </summary>
	public void Awake()
	{
		if( m_instance != null && m_instance != this )
		{
			Destroy( this.gameObject );
			return;
		}
		
		m_instance = this;
		
		if( MasterAudio.Instance == null )
		{
			Debug.LogError( "MasterAudio instance missing from scene. It has to be instantiated before the first call to AudioManager. AUDIO SYSTEM DISABLED. If this is an isolated debug/test scene, just drop a MasterAudio prefab instance in there (from AssetsBlitz/Audio)." );
			return;
		}

		// Unscaled update mode lets snapshot transitions keep running while Time.timeScale is
		// slowed or zero.
		if( Mixer != null )
			Mixer.updateMode = AudioMixerUpdateMode.UnscaledTime;

		DontDestroyOnLoad(this.gameObject);
        // Must be set before SetGameState, which returns at once while the flag is false.
        m_isInitialized = true;
        SetGameState (GameState.STOP);

        // Saved so that intro_10 can restore the frame-time cap after INTRO has raised it to 10
        // seconds.
        m_originalMaxFrameTime = Time.maximumDeltaTime;
	}

	public static bool Exists()
	{
		return m_instance != null;
	}

	void Start()
	{
		AdjustVolume();
	}
	
	/// <summary>
	/// Clearing the flag makes every method that checks m_isInitialized a no-op until Awake sets it
	/// again.
	/// </summary>
	public override void Reset()
	{
		m_isInitialized = false;
		base.Reset();
	}
	
	/// <summary>
	/// Each state picks a mixer snapshot and starts music and ambience, and often updates
	/// m_gameState. The param is stored at the end in every case except the early returns, so the
	/// next call can compare against it. Some INTRO params only play a cue and leave m_gameState
	/// unchanged.
	/// </summary>
	public void SetGameState( GameState state, string param = "", bool isForcedTransition = false )
	{
		if( !m_isInitialized )
			return;
		
		// Repeating the same state and param is ignored, so callers can report the state every
		// frame without restarting tracks.
		if( state == m_gameState && param == m_gameStateParam )
			return;
		
		switch( state )
		{
			case GameState.STOP:
			{
            	MixerTransitionTo("Loading", 0.5f);
			} break;

			case GameState.TEST:
			{
            	MixerTransitionTo("Battle", 0.5f);
			} break;
				
			case GameState.INTRO:
			{
				// The intro locks out VILLAGE until a step sets the flag back to true (intro_10 or
				// a summon note). BATTLE also reads the flag to choose the first-battle path.
				// Raising maximumDeltaTime lets long frames during the intro advance time fully
				// instead of being capped.
				m_isIntroComplete = false;
				Time.maximumDeltaTime = 10.0f;
				
				switch( param )
				{
					case "intro_01":
					{
						MixerTransitionTo("Intro", 0.5f);
						// A negative fade-out makes TransitionToAmbience leave the old ambience
						// playing. Only a forced transition fades it out over 0.5 seconds.
						TransitionToAmbience( "am_intro1", 0.0f, isForcedTransition? 0.5f : -1.0f );
						TransitionToMusic( "ms_intro1", 0.0f );
						PlayVoiceOver( "vo_intro1" );
						m_gameState = GameState.INTRO;
					} break;
						
					case "intro_02":
					{
						MixerTransitionTo("Intro", 0.5f);
						TransitionToAmbience( "am_intro2", 0.0f, isForcedTransition? 0.5f : -1.0f );
						TransitionToMusic( "ms_intro2", 0.0f, isForcedTransition? 0.5f : -1.0f );
						PlayVoiceOver( "vo_intro2" );
						m_gameState = GameState.INTRO;
					} break;
						
					case "intro_03":
					{
						PlayVoiceOver( "vo_intro3" );
					} break;
						
					case "intro_04":
					{
						MasterAudio.PlaySoundAndForget( "am_intro2_scream", 1.0f, null, 0.8f );
						PlayVoiceOver( "vo_intro4" );
					} break;
						
					case "intro_05":
					{
						MixerTransitionTo("Intro", 0.5f);
						TransitionToMusic( "ms_intro_pre3", 0.0f, 1.0f );
						PlayVoiceOver( "vo_intro5" );
						m_gameState = GameState.INTRO;
					} break;
						
					case "intro_06":
					{
						MixerTransitionTo("Intro", 0.5f);
						TransitionToAmbience( "am_intro3", 0.0f, 1.0f );
						TransitionToMusic( "ms_intro3", 0.0f, 3.0f );
						PlayVoiceOver( "vo_intro6" );
						m_gameState = GameState.INTRO;
					} break;
						
					case "intro_07":
					{
						MixerTransitionTo("Intro", 0.5f);
						TransitionToAmbience( "am_intro5", 0.0f, isForcedTransition? 0.5f : -1.0f );
						TransitionToMusic( "ms_intro4", 0.0f, 1.0f );
						PlayVoiceOver( "vo_intro7" );
						m_gameState = GameState.INTRO;
					} break;
						
					case "intro_08":
					{
						// Sent through the wrapper, so a '!'-prefixed name would be resolved. It
						// is fire-and-forget and not tracked in m_ambience.
						PlaySoundAndForget( "am_intro4", false );
						PlayVoiceOver( "vo_intro8" );
					} break;
						
					case "intro_09":
					{
					} break;
						
					case "intro_10":
					{
						MixerTransitionTo("Intro", 0.5f);
						TransitionToMusic( "ms_intro5", 0.0f, 1.0f );
						StopVoiceOver();
						m_gameState = GameState.INTRO;
						// Undoes the raised cap from the start of the intro, using the value saved
						// in Awake.
						Time.maximumDeltaTime = m_originalMaxFrameTime;
						m_isIntroComplete = true;
					} break;

					case "summonnote1":
					{
						MasterAudio.PlaySoundAndForget( "ui_letter_appear" );
						m_isIntroComplete = true;
					} break;
						
					case "summonnote2":
					{
						MasterAudio.PlaySoundAndForget( "ui_letter_open" );
						m_isIntroComplete = true;
					} break;
				}
			} break;
				
			case GameState.BATTLE:
			{
				// The first battle comes straight from an unfinished intro and gets its own
				// snapshot, hard ground and music. It moves to INTRO_BATTLE, which the branch
				// below and the BATTLE_WON and BATTLE_LOST cases check.
				if( m_gameState == GameState.INTRO && !m_isIntroComplete )
				{
	            	MixerTransitionTo("BattleIntro", 0.5f);
					SetGroundType(GroundType.HARD);
					MasterAudio.PlaySoundAndForget( "ms_firstbattle_start" );
					TransitionToMusic( "ms_firstbattle_loop", 0.15f, 0.5f );
					TransitionToAmbience( "am_stormy", 1.0f, 1.0f );
					m_gameState = GameState.INTRO_BATTLE;
				}
				else if (m_gameState != GameState.INTRO_BATTLE)
				{
	            	// A plain call, or entry from any other state, starts regular battle audio. A
	            	// param while already in BATTLE only changes the music. For example,
	            	// "bossintro" fades the battle track over 5 seconds, and "bossfight" then
	            	// starts the first-battle loop.
	            	if (param == string.Empty || m_gameState != GameState.BATTLE)
	            	{
		            	MixerTransitionTo("Battle", 0.5f);
						SetGroundType(GroundType.DIRT);
		            	TransitionToMusic( "ms_battle", 0.1f, 0.5f );
						TransitionToAmbience( "am_windy", 1.0f, 1.0f );
						m_gameState = GameState.BATTLE;
	            	}
	            	else if (param == "bossintro")
	            	{
		            	if( m_music != null && m_music.ActingVariation != null )
	            			m_music.ActingVariation.FadeOutNow(5.0f);
	            	}
	            	else if (param == "bossfight")
	            	{
	            		MasterAudio.PlaySoundAndForget( "ms_firstbattle_start" );
						TransitionToMusic( "ms_firstbattle_loop", 0.15f, 0.5f );
	            	}
				}
			} break;
					
			case GameState.BATTLE_WON:
			{
                // The boss result is chosen when ms_firstbattle_loop is playing outside
                // INTRO_BATTLE, which is the "bossfight" path. Otherwise INTRO_BATTLE gets
                // ms_firstbattle_end and a regular battle gets ms_battle_win.
                if ((m_music != null) && (m_music.ActingVariation != null) && 
                    (m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop") && 
                    m_gameState != GameState.INTRO_BATTLE)
                    TransitionToMusic("ms_bossfight_win", 0, 0.5f);
                else
                    TransitionToMusic(m_gameState != GameState.INTRO_BATTLE ? "ms_battle_win" : "ms_firstbattle_end", 0, 0.5f);

				m_gameState = state;
			} break;
				
			case GameState.BATTLE_LOST:
			{
                // This follows the same choice as BATTLE_WON with the losing tracks. The
                // first-battle end fades the old music out faster here, over 0.15 seconds instead
                // of 0.5.
                if ((m_music != null) && (m_music.ActingVariation != null) && 
                    (m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop") && 
                    m_gameState != GameState.INTRO_BATTLE)
                    TransitionToMusic("ms_bossfight_loose", 0, 0.5f);
                else
                    TransitionToMusic(m_gameState != GameState.INTRO_BATTLE ? "ms_battle_loose" : "ms_firstbattle_end", 0, 0.15f);

                m_gameState = state;
			} break;
				
			case GameState.BATTLE_FLEE:
			{
				// Only the music fades out. Ambience keeps playing until a later state replaces
				// it.
				if( m_music != null && m_music.ActingVariation != null )
					m_music.ActingVariation.FadeOutNow(1.0f);
				m_gameState = state;
			} break;
				
			case GameState.VILLAGE:
			{
				// VILLAGE is skipped while an intro is running. In that case m_gameState keeps its
				// old value, while the param below is still stored. Village music itself is
				// started by Update, not here.
				if( m_isIntroComplete )
				{
		            if( m_gameState == GameState.BATTLE && m_music != null && m_music.ActingVariation != null )
		            	m_music.ActingVariation.FadeOutNow(1.0f);
					MixerTransitionTo("Village", 0.5f);
					TransitionToAmbience( "am_village", 1.0f, 1.0f );
					SetGroundType(GroundType.DIRT);
		            m_gameState = GameState.VILLAGE;
				}
			} break;

			case GameState.VILLAGE_SUMMONER:
			{
			} break;
				
			case GameState.VILLAGE_MAP:
			{
				// "story" brings back the intro's final music track. Any other param only returns
				// the mixer to the Village snapshot.
				if (param == "story")
				{
					TransitionToMusic( "ms_intro5", 0.0f, 1.0f );
				}
				else
				{
					MixerTransitionTo("Village", 0.5f);
				}
			} break;
		}
		
		// m_stateTime is restarted on each state change that passes the early return, and Update
		// adds unscaled-by-nothing frame time to it.
		m_stateTime = 0.0f;
		m_gameStateParam = param;
	}

	/// <summary>
	/// Only DIRT gives "_dirt". Every other ground type falls back to "_hard", the default suffix
	/// set in the constructor.
	/// </summary>
	public void SetGroundType( GroundType type )
	{
		if( !m_isInitialized )
			return;

		switch( type )
		{
			case GroundType.DIRT: m_groundType = "_dirt"; break;
			default: m_groundType = "_hard"; break;
		}
	}

	/// <summary>
	/// An empty name or an uninitialized manager yields an empty result rather than null. With
	/// appendGroundType, "step" plays "step_dirt" when that group exists and "step" otherwise.
	/// </summary>
	public PlaySoundResult PlaySound(string name, float fadeInTime = 0.0f, bool appendGroundType = false)
	{
		if (!m_isInitialized || name.Length == 0)
			return new PlaySoundResult();
		
		if( name[0] == '!' )
			name = ResolveSound( name );

		PlaySoundResult res = null;
		if( appendGroundType && MasterAudio.SoundGroupExists( name + m_groundType ) )
			res = MasterAudio.PlaySound( name + m_groundType );
		else
			res = MasterAudio.PlaySound( name );

		// This produces a fade-in. The group's current volume is read, the group is dropped to
		// zero at once, and it is faded back to that volume over fadeInTime. With fadeInTime 0 the
		// volume is restored at once.
		float volume = MasterAudio.GetGroupVolume( name );
		MasterAudio.FadeSoundGroupToVolume( name, 0.0f, 0.0f );
		MasterAudio.FadeSoundGroupToVolume( name, volume, fadeInTime );
		
		return res;
	}
	
	/// <summary>
	/// Works like PlaySound, including '!' resolution and the ground-type suffix, but applies no
	/// fade-in and keeps no handle to the sound.
	/// </summary>
	public void PlaySoundAndForget(string name, bool appendGroundType = false)
	{
		if (!m_isInitialized || name.Length == 0)
			return;
		
		if( name[0] == '!' )
			name = ResolveSound( name );

		if( appendGroundType && MasterAudio.SoundGroupExists( name + m_groundType ) )
			MasterAudio.PlaySoundAndForget( name + m_groundType );
		else
			MasterAudio.PlaySoundAndForget(name);
	}
	
	/// <summary>
	/// Button types not listed here play nothing.
	/// </summary>
	public void PlayButtonSound(ButtonType buttonType)
	{
		if (!m_isInitialized)
			return;

		switch (buttonType)
		{
		case ButtonType.BACK:
		case ButtonType.CONFIRM_DIALOGUE:
			MasterAudio.PlaySoundAndForget("ui_btn_confirmdialogue");
			break;
		case ButtonType.START_BATTLE:
		case ButtonType.GENERIC:
			MasterAudio.PlaySoundAndForget("ui_btn_attacktype");
			break;
		case ButtonType.SELECT_SKILL:
			MasterAudio.PlaySoundAndForget("ui_btn_attacktype");
			break;
		case ButtonType.TABSWITCH:
		case ButtonType.TOGGLE:
		case ButtonType.SELECT_GENERIC: 
		case ButtonType.SELECT_MISSION:
			MasterAudio.PlaySoundAndForget("ui_btn_tabswitch");
			break;
		case ButtonType.SELECT_HERO:
		case ButtonType.SELECT_PET:
		case ButtonType.SELECT_ENEMY:
			MasterAudio.PlaySoundAndForget("ui_btn_selectenemy");
			break;
		case ButtonType.NOTIFICATION:
			MasterAudio.PlaySoundAndForget("ui_btn_selectenemy");
			break;
		}
	}

	/// <summary>
	/// Builds names such as "vo_story_3_2" for story 3, index 2. Voice-over plays only when that
	/// group exists, and it replaces any voice-over already tracked.
	/// </summary>
	public void PlayStoryVoiceOver( int storyId, int storyIndex )
	{
		string snd = "vo_story_" + storyId + "_" + storyIndex;
		if( MasterAudio.SoundGroupExists( snd ) )
		{
			PlayVoiceOver( snd );
		}
	}

	public void StopStoryVoiceOver()
	{
		StopVoiceOver();
	}
	
	/// <summary>
	/// The handle's own variation is faded, so other playing instances of the same group are left
	/// alone.
	/// </summary>
	public void StopSound( PlaySoundResult playSoundResult, float fadeOutTime = 0.0f )
	{
		if (!m_isInitialized)
			return;
		
		if( playSoundResult.ActingVariation != null && playSoundResult.ActingVariation.IsPlaying )
			playSoundResult.ActingVariation.FadeOutNow(fadeOutTime);
	}
	
	/// <summary>
	/// A positive fade time fades every instance of the group. Zero or a negative value stops them
	/// at once.
	/// </summary>
	public void StopSound(string name, float fadeOutTime = 0.0f)
	{
		if (!m_isInitialized)
			return;
		
		if( fadeOutTime > 0.0f )
			MasterAudio.FadeOutAllOfSound(name, fadeOutTime);
		else
			MasterAudio.StopAllOfSound(name);
	}
	
	/// <summary>
	/// Routed through PlaySoundAndForget, so nothing plays before initialization. Types not listed
	/// stay silent.
	/// </summary>
	public void PlayStatusEffectIn( EffectType type )
	{
		switch( type )
		{
			case EffectType.Shield:			PlaySoundAndForget( "fx_shield_passive" ); break;
			case EffectType.WyldShield:		PlaySoundAndForget( "fx_shield_thorn_passive" ); break;
			case EffectType.Revive:			PlaySoundAndForget( "fx_revive" ); break;
			case EffectType.Heal:			PlaySoundAndForget( "fx_heal" ); break;
			case EffectType.Freeze:			PlaySoundAndForget( "fx_freeze_passive" ); break;
			case EffectType.Buff:			PlaySoundAndForget( "fx_buff_passive" ); break;
			case EffectType.Burning:		PlaySoundAndForget( "fx_burning_passive" ); break;
			case EffectType.ChargeUp:		PlaySoundAndForget( "fx_chargeup_passive" ); break;
			case EffectType.Cleanse:		PlaySoundAndForget( "fx_cleanse" ); break;
			case EffectType.Regenerate:		PlaySoundAndForget( "fx_regenerate_passive" ); break;
			case EffectType.Debuff:			PlaySoundAndForget( "fx_debuff_passive" ); break;
			case EffectType.Mark:			PlaySoundAndForget( "fx_mark_passive" ); break;
			case EffectType.Reflect:		PlaySoundAndForget( "fx_reflect_passive" ); break;
		}
	}
	
	/// <summary>
	/// Listed types with an empty body, and all types not listed, end silently.
	/// </summary>
	public void PlayStatusEffectOut( EffectType type )
	{
		switch( type )
		{
			case EffectType.ChargeUp:		break;
			case EffectType.Buff: 			break;
			case EffectType.ShieldValueBuff:break;
			case EffectType.Debuff: 		PlaySoundAndForget( "fx_status_end" ); break;
			case EffectType.Mark: 			break;
			case EffectType.Tangle: 		PlaySoundAndForget( "fx_tangle_end" ); break;
			case EffectType.Poison: 		PlaySoundAndForget( "fx_poison_end" ); break;
		}
	}
	
	public void PlayStatusEffectFail( EffectType type )
	{
	}
	
	/// <summary>
	/// Reference-counts sound groups per id. The first load keeps the given creator, makes it a
	/// child of this persistent object and creates its groups. Later loads destroy the surplus
	/// creator and only add to the count. For example, loading "orc" twice leaves a count of 2 and
	/// one creator.
	/// </summary>
	public void LoadSoundGroup(string soundGroupId, DynamicSoundGroupCreator soundGroupCreator, ActionStateHandler actionStateHandler)
	{
		if (soundGroupCreator != null)
		{
			// Set before the initialization check so the creator never builds or drops groups by
			// itself. Only this method and UnloadSoundGroup drive it.
			soundGroupCreator.createOnAwake = false;
			soundGroupCreator.removeGroupsOnSceneChange = false;
		}
		
		if (!m_isInitialized)
			return;
		
		// An empty id or "character" means there is no own sound group, so the handler's sounds
		// are switched off and nothing is counted.
		if (soundGroupId == string.Empty || soundGroupId == "character")
		{
			if(actionStateHandler != null) actionStateHandler.SetSoundsEnabled(false);
			return;
		}
		if (!m_soundGroupReferenceCount.ContainsKey(soundGroupId))
			m_soundGroupReferenceCount[soundGroupId] = 0;
		
		
		if (m_soundGroupReferenceCount[soundGroupId] == 0)
		{
			if (soundGroupCreator == null)
			{
				Debug.LogWarning("Character " + soundGroupId + " has no sound group");
			}
			else
			{
				soundGroupCreator.gameObject.transform.SetParent(this.gameObject.transform);
				m_soundGroupReferences[soundGroupId] = soundGroupCreator;
				soundGroupCreator.CreateItems();
			}
		}
		else if (soundGroupCreator != null)				// Do not need new creator, old one hangs around
		{
			Destroy(soundGroupCreator.gameObject);
		}
		m_soundGroupReferenceCount[soundGroupId] += 1;
	}
	
	/// <summary>
	/// Lowers the count without going below zero, and an unknown id gets an entry of 0. When the
	/// count reaches zero, the stored creator removes its groups and its GameObject is destroyed.
	/// Continuing the "orc" example, the second unload does this.
	/// </summary>
	public void UnloadSoundGroup(string soundGroupId)
	{
		if (!m_isInitialized)
			return;
		
		if (soundGroupId == string.Empty || soundGroupId == "character")
			return;
		
		if (m_soundGroupReferenceCount.ContainsKey(soundGroupId))
		{
			if (m_soundGroupReferenceCount[soundGroupId] > 0)
				m_soundGroupReferenceCount[soundGroupId] -= 1;
		}
		else
			m_soundGroupReferenceCount[soundGroupId] = 0;
		
		if (m_soundGroupReferenceCount[soundGroupId] == 0 && m_soundGroupReferences.ContainsKey(soundGroupId))
		{
			if (m_soundGroupReferences[soundGroupId] != null)
			{
				m_soundGroupReferences[soundGroupId].RemoveItems();
				
				Destroy(m_soundGroupReferences[soundGroupId].gameObject);
			}
		}
	}
	
	/// <summary>
	/// Covers only the buses in SFX_BUSES, so music keeps playing while effects are paused.
	/// </summary>
	public void PauseSFX()
	{
		foreach( var bus in SFX_BUSES )
			MasterAudio.PauseBus( bus );
	}
	
	public void UnPauseSFX()
	{
		foreach( var bus in SFX_BUSES )
			MasterAudio.UnpauseBus( bus );
	}

	
	/// <summary>
	/// The level is an index into VOLUMES and is saved at once, then pushed to the mixer through
	/// AdjustVolume.
	/// </summary>
	public void SetSFXVolume(int level)
	{
		PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, level);
		PlayerPrefs.Save();
		
		AdjustVolume();
	}
	
	public void SetMusicVolume(int level)
	{
		PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, level);
		PlayerPrefs.Save();
		
		AdjustVolume();
	}

	public void SetMusicEnabled(bool enable)
	{
		// Enabling picks the top index, VOLUMES.Length - 1, which is 1 with the two entries
		// defined below.
		SetMusicVolume(enable == false ? 0 : VOLUMES.Length - 1);
	}

	public void SetSFXEnabled(bool enable)
	{
		SetSFXVolume(enable == false ? 0 : VOLUMES.Length - 1);
	}

    private void AdjustVolume()
	{
		/**
		 * If either of these keys don't exist in the PlayerPrefs, that means this is a new install. So set the volume
		 * to max.
		 */
		if (!PlayerPrefs.HasKey(GAME_SFXVOLUME_KEY) || !PlayerPrefs.HasKey(GAME_MUSICVOLUME_KEY))
		{
			PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1);
			PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1);
		}
		
		// Levels above the table are clamped down. For example, a stored 5 becomes index 1.
		int currentSFXLevel = Mathf.Min(VOLUMES.Length - 1, PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1));
        Debug.Log("SFX Volume Level: " + currentSFXLevel);
		SetMixerFloat( "SfxVolume", VOLUMES[currentSFXLevel] );

        int currentMusicLevel = Mathf.Min(VOLUMES.Length - 1, PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1));
        Debug.Log("Music Volume Level: " + currentMusicLevel);
		SetMixerFloat( "MusicVolume", VOLUMES[currentMusicLevel] );
	}
	
	public bool IsMusicEnabled()
	{
		return PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1) > 0;
	}
	
	public bool IsSFXEnabled()
	{
		return PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1) > 0;
	}

	public string CurrentMusicLevel()
	{
		// PlayerPrefs.GetInt returns 0 here when the key is missing, which shows as Off.
		return string.Format("{0} {1}", ScriptLocalization.TXT_SCRIPTS_AudioManager_Music, NameForVolumeLevel(PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY)));
	}
	
	public string CurrentSFXLevel()
	{
		return string.Format("{0} {1}", ScriptLocalization.TXT_SCRIPTS_AudioManager_SFX, NameForVolumeLevel(PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY)));
	}
	
	/// <summary>
	/// 0 maps to Off and 1 to On. Any other level shows "?".
	/// </summary>
	private string NameForVolumeLevel(int level)
	{
		switch(level)
		{
		case 0:
			return ScriptLocalization.TXT_SCRIPTS_AudioManager_Off;
		case 1:
			return ScriptLocalization.TXT_SCRIPTS_AudioManager_On;
		default:
			return "?";
		}
	}

	//---IMPLEMENTATION---------------------
	public static float[] VOLUMES = new float[]{ -106.0f, 0.0f };

	public static string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";
	public static string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";
	
	static string[] MUSIC_BUSES = new string[] {
		"music"
	};
	
	static string[] SFX_BUSES = new string[] {
		"ambience",
		"battle",
		"ui",
		"movement",
		"voice"
	};	

	/// <summary>
	/// Seeds the reference-count dictionaries and the defaults that SetGameState and Update compare
	/// against.
	/// </summary>
	public AudioManager() 
	{ 
		m_soundGroupReferenceCount = new Dictionary<string, int>();
		m_soundGroupReferences = new Dictionary<string, DynamicSoundGroupCreator>();
        m_isIntroComplete = true;
        m_gameStateParam = string.Empty;
        m_lastVillageMusicTriggerTime = -1000.0f;
        m_groundType = "_hard";
        m_curTimeScale = 1.0f;
        m_originalMaxFrameTime = 0.33f;
	}

	/// <summary>
	/// Found lazily from the mixer channel of the first MasterAudio group bus, and cached once
	/// found. Until then it is null, and MixerTransitionTo and SetMixerFloat skip their work.
	/// </summary>
	AudioMixer Mixer
	{
		get
		{
			if( m_Mixer == null )
			{
				if( MasterAudio.GroupBuses != null && MasterAudio.GroupBuses.Count > 0 && MasterAudio.GroupBuses[0].mixerChannel != null )
				{
					m_Mixer = MasterAudio.GroupBuses[0].mixerChannel.audioMixer;
					if( m_Mixer != null )
						m_Mixer.updateMode = AudioMixerUpdateMode.UnscaledTime;
				}
			}
			return m_Mixer;
		}
	}

	private void Update()
	{
		// Runs before the initialization check and logs only once, guarded by the debug flag.
		if( MasterAudio.GroupBuses.Count > 0 && MasterAudio.GroupBuses[0].mixerChannel == null && !debug )
		{
			debug = true;
			Debug.LogError( "AUDIO MIXER CHANNEL JUST BECAME NULL!" );
		}

		if( !m_isInitialized )
			return;

		m_stateTime += Time.deltaTime;
		if (m_gameState == GameState.VILLAGE || m_gameState == GameState.VILLAGE_SUMMONER || m_gameState == GameState.VILLAGE_MAP)
		{
			// Village music is restarted once m_villageMusicMinDelay seconds of unscaled time have
			// passed since the last trigger. The restart is held back while a non-looping music
			// track is still playing. The -1000 starting value lets the first check pass unless
			// the delay is larger than that gap.
			if( m_lastVillageMusicTriggerTime < Time.unscaledTime - m_villageMusicMinDelay &&
                !IsOneShotMusicPlaying() )
			{
				TransitionToMusic ( "ms_village", 0.0f, -1.0f );
				m_lastVillageMusicTriggerTime = Time.unscaledTime;
			}
		}

        // time scale
        if (Core.TimeScaleManager.Get() != null)
        {
            var sourceTimeScale = Core.TimeScaleManager.GetAudioTimeScale();

            // slomo
            if (sourceTimeScale <= Core.TimeScaleManager.GetBaseTimeScale() * 0.75f)
            {
                if (!m_isSlomoActive)
                {
                    m_isSlomoActive = true;
                    PlaySoundAndForget("ui_slomo_downer");
                }
            }
            else if (m_isSlomoActive)
            {
                m_isSlomoActive = false;
                PlaySoundAndForget("ui_slomo_upper");
            }

            // smooth a little
            m_curTimeScale = 0.8f * m_curTimeScale + 0.2f * sourceTimeScale;

            // speedup
            SetMixerFloat("WorldSfxPitch", m_curTimeScale);

            // lower volume if game is sped up
            if ((m_curTimeScale > 1.0f) && (m_gameState == GameState.BATTLE))
            {
                // Battle effects get quieter as the game speeds up. A smoothed scale of 1.5 gives
                // -3, and the value is capped at -6 from a scale of 2 upward.
                SetMixerFloat("WorldSfxVolume", -6.0f * Mathf.Min(m_curTimeScale - 1.0f, 1.0f));
            }
            else
            {

                SetMixerFloat("WorldSfxVolume", 0.0f);
            }
        }
    }

    /// <summary>
    /// Looping tracks are excluded, so only a one-shot track such as a win or loss cue holds back
    /// the village music.
    /// </summary>
    private bool IsOneShotMusicPlaying()
    {
        return (m_music != null) && (m_music.ActingVariation != null) && m_music.ActingVariation.IsPlaying && (!m_music.ActingVariation.AudioLoops);
    }

	/// <summary>
	/// The old track fades out over fadeOutTime. A negative value means a 0.1 second fade, so music
	/// is never left playing under the new track.
	/// </summary>
	private void TransitionToMusic( string newId, float fadeInTime, float fadeOutTime = -1.0f )
	{
		// transition old music
		if( m_music != null && m_music.ActingVariation != null )
		{
			if( fadeOutTime >= 0.0f )
				m_music.ActingVariation.FadeOutNow(fadeOutTime);
			else
				m_music.ActingVariation.FadeOutNow(0.1f);
		}
		
		// begin new music
		m_music = PlaySound( newId, fadeInTime );
	}
	
	/// <summary>
	/// Unlike music, a negative fadeOutTime leaves the old ambience playing, while the new one
	/// still replaces the handle.
	/// </summary>
	private void TransitionToAmbience( string newId, float fadeInTime, float fadeOutTime = -1.0f )
	{
		// transition old ambience
		if( m_ambience != null && m_ambience.ActingVariation != null )
		{
			if( fadeOutTime >= 0.0f )
				m_ambience.ActingVariation.FadeOutNow(fadeOutTime);
		}
		
		// begin new ambience
		m_ambience = PlaySound( newId, fadeInTime );
	}
	
	/// <summary>
	/// The handle is kept, so this only fades the current line. A later PlayVoiceOver overwrites
	/// it.
	/// </summary>
	private void StopVoiceOver()
	{
		// transition old voice
		if( m_voiceover != null && m_voiceover.ActingVariation != null )
		{
			m_voiceover.ActingVariation.FadeOutNow(0.5f);
		}
	}
	
	private void PlayVoiceOver( string newId )
	{
		StopVoiceOver();
		
		// begin new voice
		m_voiceover = PlaySound( newId );
	}

	/// <summary>
	/// Maps the playback time of the current music, in seconds, to a suffix for chord-matched
	/// sounds. Music other than the two tracks below, or no music at all, gives "d". For example,
	/// ms_battle at 20 seconds gives "f".
	/// </summary>
	private string GetCurrentChord()
	{
		string ret = "d";
		if( m_music != null && m_music.ActingVariation != null )
		{
			float time = m_music.ActingVariation.VarAudio.time;
			
			if( m_music.ActingVariation.SoundGroupName == "ms_battle" )
			{
				if(time < 17.44f)
				{
					ret = "d";
				}
				else if( time < 34.99f )
				{
					ret = "f";
				}
				else
				{
					ret = "d";
				}
			}
			else if( m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop" )
			{
				if(time < 14.77f)
				{
					ret = "gs";
				}
				else if( time < 18.46f )
				{
					ret = "e";
				}
				else if( time < 20.38f )
				{
					ret = "b";
				}
				else if( time < 22.16f )
				{
					ret = "a";
				}
				else if( time < 25.65f )
				{
					ret = "b";
				}
				else if( time < 33.216f )
				{
					ret = "fs";
				}
				else if( time < 36.93f )
				{
					ret = "e";
				}
				else if( time < 38.82f )
				{
					ret = "b";
				}
				else if( time < 40.71f )
				{
					ret = "a";
				}
				else
				{
					ret = "gs";
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Known '!' names get a suffix picked from the current music. For example,
	/// "!cx_rolanda_sk1_horn" during ms_battle at 20 seconds becomes "cx_rolanda_sk1_horn_f". Any
	/// other name just loses the '!'.
	/// </summary>
	private string ResolveSound( string name )
	{
		switch( name )
		{
			case "!cx_duncanvalesong_skill1_chord":
			{
				string chord = GetCurrentChord();
				return "cx_duncanvalesong_skill1_chord_" + chord;
			}
			case "!cx_rolanda_sk1_horn":
			{
				string chord = GetCurrentChord();
				return "cx_rolanda_sk1_horn_" + chord;
			}
			case "!cx_solumniacaptain_horn":
			{
				string chord = GetCurrentChord();
				return "cx_solumniacaptain_horn_" + chord;
			}
			case "!cx_centaurskald_horn":
			{
				string chord = GetCurrentChord();
				return "cx_centaurskald_horn_" + chord;
			}
			case "!ui_victorypanel_character_levelup":
			{
				string tag = string.Empty;
				// The level-up sound uses its "_boss" variant only while the boss victory music is
				// the tracked music.
				if( m_music != null && m_music.ActingVariation != null && m_music.ActingVariation.SoundGroupName == "ms_bossfight_win" )
				{
					tag = "_boss";
				}
				return "ui_victorypanel_character_levelup" + tag;
			}
		}
		return name.Substring(1);
	}
	
	private void MixerTransitionTo( string snapshotName, float timeToReach )
	{
		if( Mixer == null )
			return;

		// A missing mixer or snapshot name is ignored silently, so the current snapshot stays in
		// effect.
		var snapshot = Mixer.FindSnapshot( snapshotName );
		if( snapshot == null )
			return;

		snapshot.TransitionTo( timeToReach );
	}

    private void SetMixerFloat(string name, float value)
    {
        if (Mixer == null)
            return;

        Mixer.SetFloat(name, value);
    }

    // state
    private AudioMixer m_Mixer;
	/// <summary>
	/// Handles to the tracked music, ambience and voice-over. The Transition and voice-over methods
	/// fade the old one before replacing it, and ResolveSound and Update read the music handle.
	/// </summary>
	private PlaySoundResult m_music = null;
	private PlaySoundResult m_ambience = null;
	private PlaySoundResult m_voiceover = null;

	private bool m_isInitialized = false;
	private GameState m_gameState = GameState.STOP;

	private Dictionary<string, int> m_soundGroupReferenceCount;
	private Dictionary<string, DynamicSoundGroupCreator> m_soundGroupReferences;
    private bool m_isIntroComplete = true;
    private string m_gameStateParam = string.Empty;
	private float m_lastVillageMusicTriggerTime = -1000.0f;
    /// <summary>
    /// Suffix added by PlaySound and PlaySoundAndForget when appendGroundType is set. It is changed
    /// only through SetGroundType.
    /// </summary>
    private string m_groundType = "_hard";
    private float m_curTimeScale = 1.0f;
    private float m_originalMaxFrameTime = 0.33f;
}
