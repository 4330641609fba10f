using System.Collections.Generic;
using UnityEngine;

// A battle map's rails: the heroes' rail (set on the map) and the opponents' rails made for each
// wave, the controllers that walk the teams along them, the camera, and where the battle stands
// (current wave, boss wave, boss intro).
public partial class RailManager
{
	// Delay before a team starts to walk, in milliseconds.
	private static readonly int PLAYER_MOVEMENT_DELAY = 0;
	private static readonly int ENEMEY_MOVEMENT_DELAY = 0;

	public Rail m_PlayerRail;
	public int m_MapID = -1;
	public float m_EnemyRailLength;
	public RailMovementSettings2 m_RailMovementSettings;

	private CharacterMovementController m_PlayerController;
	private List<CharacterMovementController> m_OpponentControllers = new List<CharacterMovementController>();
	private List<Rail> m_OpponentRails = new List<Rail>();
	private CameraMovementController m_CameraController;

	private int m_CurrentWaveIndex;
	private int m_BossWaveIndex = -1;
	private float m_MinTransitionTimer;
	private bool m_BossIntroReady;
	private bool m_BossIntroStarted;
}
