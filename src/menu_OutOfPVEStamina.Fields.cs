using UnityEngine;
using UnityEngine.UI;

// The out of stamina popup: the stamina store item and its cost, the stamina bar with its fill,
// the refill button with its effects and where the flying stamina goes, and its timings (set in
// the scene).
public partial class menu_OutOfPVEStamina
{
	public int staminaStoreItemID;
	public float barFillSpeed;
	public float closeTimeAfterBuy;

	public Text m_TxtStamAmount;
	public Text m_TxtRefillTime;
	public Text m_TxtCost;
	public Text m_TxtCurrentStam;
	public Image m_ProgressBar;
	public Button m_RefillButton;
	public UIDesaturater m_RefillButtonDesaturator;
	public ParticleSystem m_BuyAnimation;
	public Transform m_StamFlySpawn;
	public RectTransform m_RtransFlyTarget;

	private GSStoreItems m_StoreObj;
	private float currStam;
	private float maxStam;
	private float barFillTarget;
	private float barFillCurrent;
	private float updateCheck;
}
