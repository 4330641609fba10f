/*
 * Awake turns the serialized step list into the id dictionary and only then publishes Instance, so
 * any code that sees a non-null Instance also sees a full dictionary. OnDestroy withdraws Instance
 * only if it still points to this object. The many public string lists hold step ids per tutorial
 * and are not checked against the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scripted tutorial as set up in the tutorial scene: every step (looked up by id) and, per
/// tutorial, the ids of its steps in order, plus the time scale that step durations are
/// multiplied by. The tutorial manager waits until this object is awake.
/// </summary>
public class TutorialData : MonoBehaviour
{
	/// <summary>
	/// Null before the first Awake, and null again after that object is destroyed.
	/// </summary>
	public static TutorialData Instance { get; private set; }

	[SerializeField]
	private List<TutorialStep> m_Steps = new List<TutorialStep>();

	/// <summary>
	/// Public and rebuilt on every Awake, so entries added from outside before then are lost.
	/// </summary>
	public Dictionary<string, TutorialStep> steps = new Dictionary<string, TutorialStep>();

	/// <summary>
	/// The default of 1 leaves step durations unchanged.
	/// </summary>
	public float timescale = 1f;
	public string originalScene;
	public string firstBattleStep;
	public IntroStory introStory = new IntroStory();

	public List<string> introSequence = new List<string>();
	public List<string> rankupSequence = new List<string>();
	public List<string> firstDefeatSequence = new List<string>();
	public List<string> petSequence = new List<string>();
	public List<string> arenaFirstBattleSequence = new List<string>();
	public List<string> arenaFirstWinSequence = new List<string>();
	public List<string> arenaPostFirstBattle = new List<string>();
	public List<string> arenaEndSequence = new List<string>();
	public List<string> skillGemSequence = new List<string>();
	public List<string> preCaerProperties = new List<string>();
	public List<string> hardmode = new List<string>();
	public List<string> slot4unlock = new List<string>();
	public List<string> summonerReview = new List<string>();
	public List<string> sideQuest_Part1Start = new List<string>();
	public List<string> sideQuest_Part1SpeedUp = new List<string>();
	public List<string> sideQuest_Part1Collect = new List<string>();
	public List<string> sideQuest_Part1End = new List<string>();
	public List<string> sideQuest_Part2Start = new List<string>();
	public List<string> sideQuest_Part2End = new List<string>();
	public List<string> sideQuest_FirstLoss = new List<string>();
	public List<string> draftDungeon_Part1Start = new List<string>();
	public List<string> lootToken = new List<string>();
	public List<string> quickLoot = new List<string>();
	public List<string> speed = new List<string>();
	public List<string> autoPlay = new List<string>();
	public List<string> tower = new List<string>();
	public List<string> talentsLowLevel = new List<string>();
	public List<string> talents = new List<string>();
	public List<string> friends = new List<string>();

	private void Awake()
	{
		steps.Clear();
		for (int i = 0; i < m_Steps.Count; ++i)
		{
			TutorialStep step = m_Steps[i];
			// Null steps and empty ids are skipped, since they cannot serve as dictionary keys.
			if (step == null || string.IsNullOrEmpty(step.id))
			{
				continue;
			}
			// For example, ids a, b, a leave a and b in the dictionary, with a taken from index 0
			// and one error logged.
			if (steps.ContainsKey(step.id))
			{
				Debug.LogError("TutorialData: two steps with the id " + step.id + "; the first is kept.");
				continue;
			}
			steps.Add(step.id, step);
		}
		Instance = this;
	}

	private void OnDestroy()
	{
		// Destroying a second TutorialData cannot clear the live object's Instance.
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
