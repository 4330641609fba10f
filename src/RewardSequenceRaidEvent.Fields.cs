/*
 * Declares only fields. The [SerializeField] private fields are set through the Unity inspector
 * but stay hidden from other classes. The unmarked private fields are runtime state that Unity
 * does not save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of RewardSequenceRaidEvent that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class RewardSequenceRaidEvent
{
	private static readonly int RAGE_POINTS_ITEM_ID;

	/// <summary>
	/// This is a single fixed key string shared by every instance, because it is static readonly.
	/// </summary>
	private static readonly string RAGE_POINTS_TOOLTIP_KEY = "RagePointsTooltipSeen";

	[SerializeField]
	private UIAnimationSequence m_BannerAnimationSequence;

	[SerializeField]
	private SpriteSwapper m_BossIcon;

	/// <summary>
	/// m_InitialProgress, m_CurrentProgress and m_FinalProgress are long, so progress totals can go
	/// beyond the int range used for damage and ranks.
	/// </summary>
	private long m_CurrentProgress;

	private GSProgressionEventGoal m_CurrentRaidEventPhaseGoal;

	private int m_DamageDealt;

	[SerializeField]
	private Text m_DamageText;

	private long m_FinalProgress;

	private int m_GuildRank;

	[SerializeField]
	private Text m_GuildRankText;

	private long m_InitialProgress;

	[SerializeField]
	private ParticleSystem m_LeftConfettiEmitter;

	private GSProgressionEventGoal m_NextRaidEventPhaseGoal;

	[SerializeField]
	private Button m_OkayButton;

	[SerializeField]
	private AnimationCurve m_ProgressAnimationCurve;

	/// <summary>
	/// Runtime state for the progress animation, paired with m_ProgressAnimationTimer below.
	/// </summary>
	private bool m_ProgressAnimationPlaying;

	private float m_ProgressAnimationTimer;

	[SerializeField]
	private Image m_ProgressBar;

	[SerializeField]
	private Text m_ProgressText;

	[SerializeField]
	private RectTransform m_RagePointsTooltipContainer;

	[SerializeField]
	private Text m_RagePointsTooltipHeaderText;

	[SerializeField]
	private Text m_RagePointsTooltipInfoText;

	[SerializeField]
	private AnimatedRewardList m_RewardsAnimation;

	/// <summary>
	/// Holds a Coroutine handle, which is what StopCoroutine needs to halt one specific running
	/// coroutine.
	/// </summary>
	private Coroutine m_RewardsAnimationCoroutine;

	[SerializeField]
	private ParticleSystem m_RightConfettiEmitter;

	[SerializeField]
	private Button m_SharedButton;

	[SerializeField]
	private UIAnimationSequence m_StatsAnimation;

	[SerializeField]
	private Text m_SubtitleText;

	[SerializeField]
	private UIAnimationSequence m_TrumpetsAnimationSequence;

	private int m_YourRank;

	[SerializeField]
	private Text m_YourRankText;
}
