/*
 * Shows the end-of-run results for the draft dungeon: rank, record, and heroes still available out
 * of the user's total. It also hides the battle options, asks the manager to update rankings, and
 * keeps the rank text current through dungeon-change notifications while shown.
 */
using UnityEngine;

public partial class menu_DraftDungeonPostRun : MonoBehaviour
{
	public void Initialize()
	{
		m_Initialized = true;
		LocUtil.AssignText(m_RankText, GameUtil.FormatNumber(DraftDungeonManager.Instance.GetCurrentRank()));
		LocUtil.AssignText(m_RecordText, GameUtil.FormatNumber(DraftDungeonManager.Instance.GetHighScore()));
		LocUtil.AssignText(m_HeroesAvailableText, DraftDungeonManager.Instance.GetAvailableHeroCount() + " / " + BlitzHelper.currentUser.units.Count);

		BattleUIManager.Instance().tapoutsideDetector.SetActive(false);
		BattleUIManager.Instance().FadeOutBattleOptions();

		// Runs after the rank text is first written; OnDungeonChanged rewrites that text whenever
		// the manager raises its dungeon-changed action while the panel is enabled.
		DraftDungeonManager.Instance.UpdateRankings();

		gameObject.SetActive(true);
	}

	public void ButtonVillage()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		BattleInitData.returnToVillageHome = true;
		PostBattleClearManager.Instance.EnterVillage();
	}

	private void Awake()
	{
		// Hides the panel on first activation unless Initialize already ran.
		if (!m_Initialized)
		{
			gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		DraftDungeonManager.Instance.AddDungeonChangedAction(OnDungeonChanged);
	}

	private void OnDisable()
	{
		DraftDungeonManager.Instance.RemoveDungeonChangedAction(OnDungeonChanged);
	}

	private void OnDungeonChanged()
	{
		LocUtil.AssignText(m_RankText, GameUtil.FormatNumber(DraftDungeonManager.Instance.GetCurrentRank()));
	}
}
