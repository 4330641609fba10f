using UnityEngine;

// The summoning portal in the village: its idle, active, loading and summoning effects, the hero
// or hero pieces it brings out, the camera it moves, and the timers of the sequence.
public partial class SummonPortalBehaviour
{
	private static GameObject villageSummonRef;

	private bool m_IsSummoning;
	private bool m_WaitingForHero;
	private bool m_SummonIsHeroPieces;
	private bool m_SkipSequence;
	private int m_HeroID;
	private int m_Rarity;
	private string mKeyPrefab;
	private float mCharacterTimer;
	private float mHeroPieceTimer;
	private float mCameraAnimationTimer;
	private Vector3 mainCameraDefaultPos;
	private Vector3 mainCameraDefaultEulers;
	private Texture2D m_CroppedTexture;

	private GameObject mIdleObject;
	private GameObject mActiveObject;
	private GameObject mLoadingFX;
	private GameObject mSummonFX;
	private GameObject mHeroPieceFX;
	private GameObject mSummonObject1;
	private GameObject mSummonObject2;
	private GameObject mUIObject1;
	private GameObject mUIObject2;

	public float m_SummonDuration;
	public float m_MaxScale = 1f;
	public string m_DefaultKeyPrefabName;
	public Material m_Material;
	public GameObject m_IdleSequencePrefab;
	public GameObject m_ActiveSequencePrefab;
	public GameObject m_LoadingFXPrefab;
	public GameObject[] m_SummoningFXPrefab = new GameObject[0];
	public GameObject m_SummoningFXPrefabTutorial;
	public GameObject[] m_HeroPiecePrefabs = new GameObject[0];
	public GameObject m_HeroPieceFXPrefab;
	public Transform m_HeroPieceAnimationTarget;
	public AnimationCurve m_HeroPieceZingCurve;
}
