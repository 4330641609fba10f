using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// The player level-up sequence: the new level and its banner, the rewards and unlocks placed into
// their slots, the confetti, and the fade timings.
public partial class LevelUpSequence
{
	private int m_NewLevel;
	private int m_CurrentLevel;
	private bool m_IsAnimating;
	private int m_RewardCount;
	private int m_UnlockCount;
	private List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();
	private List<listItem_GenericItemNamed> m_UnlockItems = new List<listItem_GenericItemNamed>();
	private List<bool> m_RewardAudioPlayed = new List<bool>();
	private List<bool> m_UnlockAudioPlayed = new List<bool>();

	public RectTransform sequenceNewGo;
	public Text m_TxtNewUserLvl;
	public Image m_Banner;
	public SkeletonAnimation m_SkeletonAnimation;
	public ParticleSystem m_ConfettiRight;
	public ParticleSystem m_ConfettiLeft;
	public GameObject m_ListItemPrefab;
	public List<RectTransform> m_RewardSlots = new List<RectTransform>();
	public List<RectTransform> m_UnlockSlots = new List<RectTransform>();
	public float m_BannerFadeDuration;
	public float m_SingleUnlockFadeStart;
	public float m_SingleUnlockFadeDuration;
}
