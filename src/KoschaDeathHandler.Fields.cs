using UnityEngine;

// A two-stage death: the main model burns away and the second stage takes its place (and the other
// way round on revive), with a death and a revive effect each spawned after its delay.
public partial class KoschaDeathHandler
{
	public BattleChar m_BattleChar;
	public ActionStateHandler m_ActionStateHandler;
	public Animator m_MainAnimator;
	public Animator m_SecondStageAnimator;
	public SkinnedMeshRenderer m_MainRenderer;
	public SkinnedMeshRenderer m_SecondStageRenderer;
	public float m_BurnDuration;
	public float m_StageTwoIntroDelay;
	public float m_StageTwoOutroDelay;

	public GameObject m_DeathFXPrefab;
	public Transform m_DeathFXParent;
	public float m_DeathFXDelay;
	public GameObject m_ReviveFXPrefab;
	public Transform m_ReviveFXParent;
	public float m_ReviveFXDelay;

	private GameObject m_DeathFX;
	private GameObject m_ReviveFX;
	private bool m_Dead;
	private bool m_Reviving;
	private bool m_TriggeredDeathFX;
	private float m_BurnTimer;
	private float m_DeathTimer;
	private float m_ReviveTimer;
}
