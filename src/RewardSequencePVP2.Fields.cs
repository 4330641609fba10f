/*
 * Only fields, no methods. The public fields are serialized by Unity and assigned in the
 * inspector. The three private fields are runtime state that the screen's logic keeps between
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;

// The PvP result screen's scene references and state: both players' names, ranks and trophies with
// their change, the victory and defeat banner sequences, and the progression event tracker.
public partial class RewardSequencePVP2
{
	public Text m_VictorySubtitleText;
	public Text m_DefeatSubtitleText;
	/// <summary>
	/// Each outcome has a main spawn sequence and a main despawn sequence, plus three numbered ones
	/// of each, so victory and defeat are two matching groups of eight sequences.
	/// </summary>
	public UIAnimationSequence m_VictorySpawnSequence;
	public UIAnimationSequence m_VictorySpawn1Sequence;
	public UIAnimationSequence m_VictorySpawn2Sequence;
	public UIAnimationSequence m_VictorySpawn3Sequence;
	public UIAnimationSequence m_VictoryDespawnSequence;
	public UIAnimationSequence m_VictoryDespawn1Sequence;
	public UIAnimationSequence m_VictoryDespawn2Sequence;
	public UIAnimationSequence m_VictoryDespawn3Sequence;
	public UIAnimationSequence m_DefeatSpawnSequence;
	public UIAnimationSequence m_DefeatSpawn1Sequence;
	public UIAnimationSequence m_DefeatSpawn2Sequence;
	public UIAnimationSequence m_DefeatSpawn3Sequence;
	public UIAnimationSequence m_DefeatDespawnSequence;
	public UIAnimationSequence m_DefeatDespawn1Sequence;
	public UIAnimationSequence m_DefeatDespawn2Sequence;
	public UIAnimationSequence m_DefeatDespawn3Sequence;

	public Text m_PlayerNameText;
	public Text m_PlayerGuildNameText;
	public Text m_PlayerRankText;
	public Text m_PlayerRankChangeText;
	public GameObject m_PlayerRankUpArrow;
	public GameObject m_PlayerRankDownArrow;
	public SpriteSwapper m_PlayerTrophyIcon;
	public Text m_PlayerTrophyText;
	public Text m_PlayerTrophyChangeText;

	/// <summary>
	/// The opponent group mirrors the player's, except that it has no trophy change text.
	/// </summary>
	public Text m_OpponentNameText;
	public Text m_OpponentGuildNameText;
	public Text m_OpponentRankText;
	public Text m_OpponentRankChangeText;
	public GameObject m_OpponentRankUpArrow;
	public GameObject m_OpponentRankDownArrow;
	public SpriteSwapper m_OpponentTrophyIcon;
	public Text m_OpponentTrophyText;

	public GameObject m_OkayButton;
	public GameObject m_ProgressionEventTrackerPrefab;
	public Transform m_ProgressionEventTrackerParent;

	private submenu_SummonerProgressionTracker m_ProgressionEventTracker;
	/// <summary>
	/// These are private, non-serialized flags, so they start false each time the component is
	/// created.
	/// </summary>
	private bool m_Victory;
	private bool m_OkayPressed;
}
