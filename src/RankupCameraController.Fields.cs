using UnityEngine;
using UnityEngine.UI;

// The rank-up scene: the hero model and cameras, the stars that light up, the white flash, the
// shake of the UI, and the rank-up popup it opens at the end.
public partial class RankupCameraController
{
	private Camera m_HeroCollectionCamera;
	private GameObject m_Go;
	private Character m_Char;
	private Vector3 m_StarParentOrigPos;
	private Vector2 m_UIShakeUIOrigAnchoredPosition;
	private float m_UIShakeVar1;
	private float m_UIShakeVar2;

	public Camera m_Camera;
	public GameObject m_StarParent;
	public Vector3 m_StarParentAnimPos;
	public GameObject[] m_3DStars = new GameObject[0];
	public RankStars m_Stars;
	public RectTransform m_UIShakeUIElement;
	public RectTransform m_MenuStats;
	public subMenu_RankUpgrade m_RankupPopup;
	public Image m_WhiteFlash;
	public float m_WhiteFlashFadeTime;
	public float m_WaitForAnimTime;
}
