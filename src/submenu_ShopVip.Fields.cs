using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The VIP tab of the shop: the carousel of VIP tier widgets and its buttons, the focused tier, the
// tooltip, and the timings of the free points and reward sequences.
public partial class submenu_ShopVip
{
	private bool m_Initialized;
	private bool m_CarouselWasStopped;
	private GSVipTier m_FocusedTier;
	private List<VipTierWidget> m_TierWidgets = new List<VipTierWidget>();

	public GameObject m_VipTierExample;
	public RectTransform m_CarouselParent;
	public CarouselMenu m_Carousel;
	public Button m_LeftButton;
	public Button m_RightButton;
	public VipTooltip m_VipTooltip;
	public Text m_HeaderText;
	public GameObject m_RewardSequenceOverlay;
	public ParticleSystem[] m_RewardParticles = new ParticleSystem[0];
	public float m_PreFreePointsCollectionDelay;
	public float m_RewardSequenceBarFillDuration;
	public float m_RewardParticleFillDelayPercent;
	public float m_PostCollectionSequenceDelay;
}
