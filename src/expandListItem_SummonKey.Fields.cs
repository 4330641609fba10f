using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// One key of the summoner's key list: its texts and image, the free, new and VIP banners, the
// quantity with the key's animation, particles and glow, and the click callback.
public partial class expandListItem_SummonKey
{
	private Action<expandListItem_SummonKey> m_Resp;

	public bool ignoreInputForTutorial;

	public Text m_TxtName;
	public Text m_TxtDesc;
	public Text m_TxtQuantity;
	public Text m_TxtFreeSummonTime;
	public SpriteSwapper m_KeyImage;
	public GameObject m_FreeSummonBanner;
	public GameObject m_NewSummonBanner;
	public GameObject m_VIPIcon;
	public Animation m_KeyAnimation;
	public ParticleSystem m_KeyParticles;
	public Image m_KeyGlow;
	public Button m_StoneBackground;
	public EventTrigger m_KeyGraphicTrigger;
}
