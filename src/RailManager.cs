using Core;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.Events;

#if ENABLE_PROFILER
using UnityEngine.Profiling;
#endif

public partial class RailManager : MonoBehaviour
{
	// Constants
	public static readonly float BOSSINTRO_READY_TIME = 3.5f;
	private static readonly float BOSSINTRO_START_TIME = 0.25f;
	public static readonly string RAIL_MOVEMENT_SETTINGS_PATH = "Assets/AssetsBlitz/RailMovementSettings/{0}.asset";
	public static readonly string RAIL_MOVEMENT_SETTINGS_NAME = "RailMovementSettings";
	private static readonly float MIN_TRANSITION_DURATION = 2f;

	// Static Methods
	public static RailMovementSettings2 LoadRailMovementSettings()
	{
		RailMovementSettings2 settings = null;
		if (DMBundleUtil.IsInitialized())
		{
			settings = DMBundleUtil.LoadAsset<RailMovementSettings2>(RAIL_MOVEMENT_SETTINGS_NAME);
		}
		else
		{
			Debug.LogError(string.Format("RailManager.LoadRailMovementSettings: Asset bundles not initialized."));
		}
		
		return settings;
	}
	
	public int GetMapID() { return BattleInitData.map == null ? m_MapID : BattleInitData.map.m_MapID;  }
	public bool IsBossWave(int waveIndex) { return m_BossWaveIndex == waveIndex; }

	// Public Methods
	public void LoadSettings()
	{
		if (m_RailMovementSettings == null)
		{
			m_RailMovementSettings = LoadRailMovementSettings();
		}
	}

	public SimpleTransform GetCurrentEnemyControllerOrientation() { return new SimpleTransform(m_OpponentControllers[m_CurrentWaveIndex].transform); }
	public SimpleTransform GetCurrentPlayerControllerOrientation() { return new SimpleTransform(m_PlayerController.transform); }
	
	public CharacterMovementController GetPlayerMovementController(){ return m_PlayerController; }
	
	public CharacterMovementController GetOpponentMovementController(int controllerIndex)
	{
		if (controllerIndex < 0 || controllerIndex >= m_OpponentControllers.Count)
		{
			return null;
		}
		
		return m_OpponentControllers[controllerIndex];
	}
	
	public void AddDelayedEntryPlayerCharacter(Transform member, int positionIndex)
	{ 
		m_PlayerController.AddMember(member, positionIndex);
		UpdateControllerFormation(m_PlayerController, true, m_BossWaveIndex == m_CurrentWaveIndex);
		m_PlayerController.RemoveMemberAtPosition(positionIndex);
		Vector3 newDestination = m_PlayerController.GetWorldPositionForIndex(positionIndex);
		int delayedEntryRailIndex = GenerateDelayedEntryRail(newDestination);
		m_OpponentControllers[delayedEntryRailIndex].AddMember(member, 0);
		m_PlayerController.SnapMembersToPositions();
	}
	
	public void AddPlayerCharacter(Transform member, int positionIndex)
	{ 
		m_PlayerController.AddMember(member, positionIndex);
		UpdateControllerFormation(m_PlayerController, true, m_BossWaveIndex == m_CurrentWaveIndex);
		m_PlayerController.SnapMembersToPositions();
	}
	
	public void AddOpponentCharacter(int controllerIndex, Transform member, int positionIndex)
	{ 
		GenerateNeededOpponentRails(controllerIndex);
		m_OpponentControllers[controllerIndex].AddMember(member, positionIndex);
		UpdateControllerFormation(m_OpponentControllers[controllerIndex], false, m_BossWaveIndex == controllerIndex);
		m_OpponentControllers[controllerIndex].SnapMembersToPositions();
	}
	
	public void AddOpponentBoss(int controllerIndex, Transform member, int positionIndex)
	{ 
		if (m_BossWaveIndex > 0)
		{
			Debug.LogError(gameObject.name+"."+GetType().Name+
				".AddBoss: Cannot add "+ member.gameObject.name + " as a second boss.");
			AddOpponentCharacter(controllerIndex, member, positionIndex);
			return;
		}
		
		m_BossWaveIndex = controllerIndex;
		
		m_PlayerRail.mBossRail = true;
		m_PlayerRail.BuildBossSegment();
		if (!GenerateNeededOpponentRails(m_BossWaveIndex))
		{
			ReGenerateOpponentBossRail(m_BossWaveIndex);
		}
		m_OpponentControllers[controllerIndex].AddMember(member, positionIndex);
		UpdateControllerFormation(m_OpponentControllers[controllerIndex], false, true);
		m_OpponentControllers[controllerIndex].IncrementSegmentIndex();
		m_OpponentControllers[controllerIndex].SnapMembersToPositions();
	}
	
	public float StartPlayerMovement()
	{
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;
		
		SimpleTransform pathEndPostion = m_PlayerController.CalculateSegmentEndOrientation();
		CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation(GetMapID(), false);
		SimpleTransform endWorldCameraPostion = CalculateCameraOrientation(pathEndPostion, cameraOrientation.m_CameraPositionOffset, cameraOrientation.m_CameraLookPointOffset);

		m_CurrentWaveIndex++;
		
		m_PlayerController.StartMovement(PLAYER_MOVEMENT_DELAY);
		m_CameraController.StartTransition(endWorldCameraPostion, m_PlayerController.GetMovementDuration(), m_RailMovementSettings.m_CameraMotionCurve);
		m_CameraController.StartLookAt(m_PlayerController.transform, cameraOrientation.m_CameraLookPointOffset, 
		                               m_PlayerController.GetMovementDuration(), 0.25f);
		m_CameraController.BlendFOV(cameraOrientation.m_FieldOfView, m_PlayerController.GetMovementDuration(), false, 
		                            m_RailMovementSettings.m_CameraMotionCurve);
		
		float minLength = m_PlayerController.GetMovementDuration();
		if(m_CurrentWaveIndex < m_OpponentControllers.Count)
		{//Opponent movement lags one wave-index behind roster, take max if need be.
			minLength = Mathf.Max(minLength, m_OpponentControllers[m_CurrentWaveIndex].GetMovementDuration()) + 1f;
			if(DialogueManager.Get() != null)
				DialogueManager.Get().TransitionStarting(m_PlayerController.GetMovementDuration() - m_OpponentControllers[m_CurrentWaveIndex].GetMovementDuration());
		}
		
		return Mathf.Max(minLength, MIN_TRANSITION_DURATION);
	}
	
	public float StartOpponentMovement(int controllerIndex)
	{
		if (controllerIndex < 0 || controllerIndex >= m_OpponentControllers.Count)	
		{
			Debug.LogError("RailManager.StartOpponentMovement: ");
			return 0.0f;
		}
		
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;

		m_OpponentControllers[controllerIndex].StartMovement(ENEMEY_MOVEMENT_DELAY);
			
		if(BattleManager.Instance() != null && BattleManager.Instance().loadingComplete)
		{
			if(DialogueManager.Get()!= null)
				DialogueManager.Get().BattleStarting();
		}

		return Mathf.Max(m_OpponentControllers[controllerIndex].GetMovementDuration(), MIN_TRANSITION_DURATION);
	}
	
	public float EnterFromOffscreen()
	{
		int offscreenIndex = m_OpponentControllers.Count - 1;
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;
		m_OpponentControllers[offscreenIndex].StartMovement(ENEMEY_MOVEMENT_DELAY);
		return Mathf.Max(m_OpponentControllers[offscreenIndex].GetMovementDuration(), MIN_TRANSITION_DURATION);
	}
	
	public void SetupBossIntro()
	{
		if (IntroManager.Get() != null)
		{
			IntroManager.Get().SetupIntro();
		}	
	}
	
	public void ReadyBossIntro()
	{
		if(!m_BossIntroStarted)
			AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE,"bossintro");
		
		m_BossIntroReady = true;

		UpdateControllerFormation(m_PlayerController, true, true);
			
		SimpleTransform pathEndPostion = m_PlayerController.CalculateSegmentEndOrientation();
		CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation(GetMapID(), true);
		SimpleTransform endWorldCameraPostion = CalculateCameraOrientation(pathEndPostion, cameraOrientation.m_CameraPositionOffset, cameraOrientation.m_CameraLookPointOffset);

		if (m_CameraController.IsInAnimation())
		{
			m_CameraController.SetAnimationEndOrientation(endWorldCameraPostion);
			if (cameraOrientation.m_FieldOfView > Core.Util.EPSILON)
			{
				m_CameraController.SetBaseFOV(cameraOrientation.m_FieldOfView);
			}
		}
		else
		{		
			m_CameraController.StartTransition(endWorldCameraPostion, 0.0f, null);
			Vector3 lookPointPosition = pathEndPostion.GetPosition()+ pathEndPostion.GetRotation() * cameraOrientation.m_CameraLookPointOffset;
			m_CameraController.StartLookAt(lookPointPosition, 0.0f, 0.0f);
			m_CameraController.BlendFOV(cameraOrientation.m_FieldOfView, 0.0f, false, null);
		}
		
		BattleTextManager.ClearAllText();
	}
	
	public void StartBossIntro()
	{
		AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE,"bossfight");
		
		m_BossIntroStarted = true;
		if (IntroManager.Get() != null)
		{
			IntroManager.Get().StartIntro();
		}	
	}
	
	private void UpdateControllerFormation(CharacterMovementController characterMovementController, bool player, bool boss)
	{
		if (characterMovementController.GetMemberCount() <= 0)
		{
			return;
		}
		
		Formation2 formationPositions = m_RailMovementSettings.FindFormation(GetMapID(), player, boss, characterMovementController.GetMemberCount());
		
		characterMovementController.SetFormation(formationPositions);
	}
	
	
	// Private Methods
	private void Update()
	{
		if (m_CurrentWaveIndex == m_BossWaveIndex)
		{
			m_MinTransitionTimer -= Time.deltaTime;
			if (m_MinTransitionTimer <= 0.0f)
			{
				if(!m_BossIntroStarted && m_PlayerController.GetMovementDurationRemaining() < BOSSINTRO_START_TIME)
				{
					StartBossIntro();
				}
				if(!m_BossIntroReady && m_PlayerController.GetMovementDurationRemaining() < BOSSINTRO_READY_TIME)
				{
					ReadyBossIntro();
				}
			}
		}
		else if(m_CurrentWaveIndex < m_OpponentRails.Count && m_CurrentWaveIndex > 0 && 
		        m_OpponentControllers[m_CurrentWaveIndex].IsMoving()==false &&
		        m_OpponentControllers[m_CurrentWaveIndex].IsFinishedRail()==false &&
		        m_PlayerController.GetMovementDurationRemaining() < m_OpponentControllers[m_CurrentWaveIndex].GetMovementDuration())
		{
			StartOpponentMovement(m_CurrentWaveIndex);
		}
	}

	private bool GenerateNeededOpponentRails(int controllerIndex)
	{
		int numNeededRails = controllerIndex+1 - m_OpponentControllers.Count;
		for (int waveIndex = 0; waveIndex < numNeededRails; ++waveIndex)
		{
			GenerateOpponentRail();
		}
		return numNeededRails > 0;
	}
	
	private void GenerateOpponentRail()
	{
		int sourceSegmentIndex = Mathf.Clamp(m_OpponentRails.Count-1, 0, m_PlayerRail.GetSegmentCount() - 1);
		int sourceWaypointIndex = m_PlayerRail.GetActiveSegment(sourceSegmentIndex).mWaypoints.Length - 1;
		if(m_OpponentRails.Count == 0)
		{
			sourceSegmentIndex = 0;
			sourceWaypointIndex = 0;
		}
		Waypoint sourceWaypoint = m_PlayerRail.GetActiveSegment(sourceSegmentIndex).mWaypoints[sourceWaypointIndex];
		
		Rail rail = new GameObject("OpponentRail"+m_OpponentRails.Count).AddComponent<Rail>();
		Segment segment = new GameObject().AddComponent<Segment>();
		Waypoint startWaypoint = new GameObject().AddComponent<Waypoint>();
		Waypoint endWaypoint = new GameObject().AddComponent<Waypoint>();
		Vector3 forward = Util.Vector2To3(-sourceWaypoint.forward2D, 0.0f).normalized;
		startWaypoint.transform.forward = forward;
		startWaypoint.transform.position = sourceWaypoint.transform.position + forward * - 10.0f;
		startWaypoint.mForwardInfluence = 0.0f;
		startWaypoint.mBackwardInfluence = 0.0f;
		endWaypoint.transform.forward = forward;
		endWaypoint.transform.position = startWaypoint.transform.position + forward * - m_EnemyRailLength;
		endWaypoint.mForwardInfluence = 0.0f;
		endWaypoint.mBackwardInfluence = 0.0f;
		segment.mWaypoints = new Waypoint[]{endWaypoint, startWaypoint};
		rail.SetSegments(new Segment[]{segment});
		rail.Organize();
		rail.transform.SetParent(m_PlayerRail.transform.parent, true);
		
		m_OpponentRails.Add(rail);
		m_OpponentControllers.Add(CharacterMovementController.SetupController(
		    rail, m_RailMovementSettings.FindFormation(-1, false, false, 1),
			m_RailMovementSettings.m_CharacterMotionCurve));
	}
	
	private int GenerateDelayedEntryRail(Vector3 destination)
	{
		int sourceSegmentIndex = m_PlayerRail.GetSegmentCount();
		int sourceWaypointIndex = m_PlayerRail.GetActiveSegment(sourceSegmentIndex-1).mWaypoints.Length - 1;

		Waypoint sourceWaypoint = m_PlayerRail.GetActiveSegment(sourceSegmentIndex-1).mWaypoints[sourceWaypointIndex];
		
		Rail rail = new GameObject("PlayerRail"+m_PlayerRail.GetSegmentCount()).AddComponent<Rail>();
		Segment segment = new GameObject().AddComponent<Segment>();
		Waypoint startWaypoint = new GameObject().AddComponent<Waypoint>();
		Waypoint endWaypoint = new GameObject().AddComponent<Waypoint>();
		Vector3 forward = Util.Vector2To3(sourceWaypoint.forward2D, 0.0f).normalized;
		startWaypoint.transform.forward = forward;
		startWaypoint.transform.position = destination;
		startWaypoint.mForwardInfluence = 0.0f;
		startWaypoint.mBackwardInfluence = 0.0f;
		endWaypoint.transform.forward = forward;
		endWaypoint.transform.position = startWaypoint.transform.position + forward * - 10.0f;
		endWaypoint.mForwardInfluence = 0.0f;
		endWaypoint.mBackwardInfluence = 0.0f;
		segment.mWaypoints = new Waypoint[]{endWaypoint, startWaypoint};
		rail.SetSegments(new Segment[]{segment});
		rail.Organize();
		rail.transform.SetParent(m_PlayerRail.transform.parent, true);
		
		Formation2 pseudoFormation = new Formation2();
		pseudoFormation.SetPlacementCount(1);
		pseudoFormation.SetPlacement(0, new LocalTransform());
		m_OpponentControllers.Add(CharacterMovementController.SetupController(rail, 
		    pseudoFormation, m_RailMovementSettings.m_CharacterMotionCurve));
		return m_OpponentControllers.Count-1;
	}
	
	private void ReGenerateOpponentBossRail(int waveIndex)
	{
		Segment sourceSegment = m_PlayerRail.GetActiveSegment(m_PlayerRail.GetSegmentCount()-1);
		Waypoint sourceWaypoint = sourceSegment.mWaypoints[sourceSegment.mWaypoints.Length-1];
		Rail rail = m_OpponentRails[waveIndex];
		Segment segment = rail.GetActiveSegment(0);
		for (int i=0; i<segment.mWaypoints.Length; ++i)
		{
			Destroy(segment.mWaypoints[i].gameObject);
		}
		
		Waypoint startWaypoint = new GameObject().AddComponent<Waypoint>();
		Waypoint endWaypoint = new GameObject().AddComponent<Waypoint>();
		Vector3 forward = Util.Vector2To3(-sourceWaypoint.forward2D, 0.0f).normalized;
		startWaypoint.transform.forward = forward;
		startWaypoint.transform.position = sourceWaypoint.transform.position + forward * - 10.0f;
		startWaypoint.mForwardInfluence = 0.0f;
		startWaypoint.mBackwardInfluence = 0.0f;
		endWaypoint.transform.forward = forward;
		endWaypoint.transform.position = startWaypoint.transform.position + forward * - m_EnemyRailLength;
		endWaypoint.mForwardInfluence = 0.0f;
		endWaypoint.mBackwardInfluence = 0.0f;
		segment.mWaypoints = new Waypoint[]{endWaypoint, startWaypoint};
		rail.Organize();
		rail.BuildRail();
	}

	private void Awake()
	{
		if (m_PlayerRail == null)
		{
			PopupManager popupManager = PopupManager.Instance();
			string title = ScriptLocalization.TXT_SCRIPTS_Connection_ErrorStartingBattle;
			string message = ScriptLocalization.TXT_SCRIPTS_Connection_PleaseRetryBattleLater;
			popupManager.NewOkayPopup(title, message, () =>
			{
				if (menu_BattleOptions.Get() != null)
				{
					menu_BattleOptions.Get().FleeNoQuestionsAsked();
				}
				else
				{
					BattleInitData.battleCanceled = true;
				}
			});
			return;
		}
		
		LoadSettings();
		m_PlayerRail.mBossRail = false;
		m_PlayerRail.GetSegments();
		m_PlayerController = CharacterMovementController.SetupController(m_PlayerRail,
		    m_RailMovementSettings.FindFormation(-1, true, false, 1), m_RailMovementSettings.m_CharacterMotionCurve);
	}

	IEnumerator Start()
	{
		SimpleTransform firstWaypointOrientation = m_PlayerController.CalculateSegmentStartOrientation();
		CameraOrientation2 camerOrientation = m_RailMovementSettings.FindCameraOrientation(GetMapID(), m_BossWaveIndex == 0);
		SimpleTransform startWorldCameraOrientation = CalculateCameraOrientation(firstWaypointOrientation,
		    camerOrientation.m_CameraPositionOffset, camerOrientation.m_CameraLookPointOffset);
		while(Camera.main == null)
		{
			yield return null;
		}
		
		Camera.main.transform.position = startWorldCameraOrientation.GetPosition();
		Camera.main.transform.rotation = startWorldCameraOrientation.GetRotation();
		
		m_CameraController = CameraMovementController.Instance();
		m_CameraController.BlendFOV(camerOrientation.m_FieldOfView, 0.0f, false, null);
	}

	private SimpleTransform CalculateCameraOrientation(SimpleTransform waypointOrientation, 
	                                                  Vector3 cameraPositionOffset, Vector3 cameraLookPointOffset)
	{
		Vector3 focusPosition = waypointOrientation.GetPosition() + waypointOrientation.GetRotation() * cameraLookPointOffset;
		Vector3 localCameraPosition = waypointOrientation.GetPosition() + waypointOrientation.GetRotation() 
			* cameraPositionOffset;
		Vector3 forward = (focusPosition - localCameraPosition).normalized;
		return new SimpleTransform(localCameraPosition, Quaternion.LookRotation(forward));
	}
}
