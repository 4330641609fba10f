using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The guild donation popup's scene references and state: the hero token list, the donate panel with
// its held button and batched sending, and the coin reward that the donations earn.
public partial class DonationsPopup
{
	public partial class CharacterCount
	{
		public GSCharacter character;
		public Character characterInstance;
		public int count;
	}

	public GameObject m_Window;
	public ScrollBox2 m_ScrollBox;
	public GameObject m_EntryPrefab;
	public GameObject m_DonatePanel;
	public Transform m_DonatePanelParent;
	public SpriteSwapper m_HeroImage;
	public Image m_TokenProgress;
	public Text m_TokenCount;
	public Button m_DonateButton;
	public Text m_Coins;
	public Image m_CoinAnchor;
	public UI.UIBaseAnimationHandler m_CoinAnim;
	public Text m_DonationCoinRewardText;
	public float m_DonationCoinRewardDuration;

	private DonationBonus m_DonationBonus;
	private bool m_Inited;
	private int m_SelectedClassID;
	private int m_CurrentTotal;
	private int m_CurrentDonations;
	private float m_TimeToSend;
	private bool m_DonateHeld;
	private float m_DonateButtonTimer;
	private bool waitingForServerResponse;
	private bool titanLevelledUp;
	private float m_CoinCount;
	private List<float> m_CoinCollections = new List<float>();
	private float? m_DonationCoinTimer;
}
