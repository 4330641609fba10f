/*
 * Fills the post-battle panel of a draft dungeon run with the floor and battle numbers, floor
 * progress, rank, record and the tier's chest icon. It hides the battle options until Next
 * restores them, and while enabled it keeps the rank text in step with dungeon-change
 * notifications.
 */
using UnityEngine;
using I2.Loc;
using Core;

public partial class menu_DraftDungeonPostBattle : MonoBehaviour
{
	public void Initialize()
	{
		m_Initialized = true;
		DraftDungeonManager dungeonManager = DraftDungeonManager.Instance;

		m_FloorIndex = dungeonManager.GetFloorIndex();
		int battleIndex = dungeonManager.GetBattleIndex();
		// A battle index of 0 means the last battle finished the previous floor, so the screen
		// shows that floor as complete and hides Next. With a per-floor maximum of 5, floor index
		// 2 and battle index 0 become floor 1, battle 5, overall battle 1*5+5 = 10.
		if (battleIndex == 0)
		{
			// This post battle screen is for the previous floor.
			m_FloorIndex--;
			battleIndex = DraftDungeonManager.MAX_BATTLES_PER_FLOOR;
			m_NextButton.gameObject.SetActive(false);
		}

		int battle = DraftDungeonManager.MAX_BATTLES_PER_FLOOR * m_FloorIndex + battleIndex;

		GSDraftDungeonFloor floor = dungeonManager.GetFloor(m_FloorIndex);
		string floorName = Str.EMPTY;
		if (floor != null)
		{
			floorName = LocUtil.Localize(floor.floorName);
		}
		// Falls back to the overall battle number when the floor is missing or its name localizes
		// to empty.
		if (Str.IsEmpty(floorName))
		{
			floorName = string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber(battle));
		}
		LocUtil.AssignText(m_FloorNumberText, floorName);
		LocUtil.AssignText(m_BattleNumberText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber(battle)));

		LocUtil.AssignText(m_ProgressText, GameUtil.FormatNumber(battleIndex) + " / " + GameUtil.FormatNumber(DraftDungeonManager.MAX_BATTLES_PER_FLOOR));
		m_ProgressBar.fillAmount = battleIndex / (float)DraftDungeonManager.MAX_BATTLES_PER_FLOOR;
		// The glow shows only for a full floor, which always holds after the battle-index-0
		// adjustment.
		m_FloorCompleteGlow.SetActive(battleIndex >= DraftDungeonManager.MAX_BATTLES_PER_FLOOR);

		LocUtil.AssignText(m_RankText, GameUtil.FormatNumber(dungeonManager.GetCurrentRank()));
		LocUtil.AssignText(m_RecordText, GameUtil.FormatNumber(dungeonManager.GetHighScore()));

		m_ChestIcon.SetSprite(DB.PvpDB.GetSmallLeagueChest(dungeonManager.GetPvPTier()));

		BattleUIManager.Instance().tapoutsideDetector.SetActive(false);
		BattleUIManager.Instance().FadeOutBattleOptions();

		gameObject.SetActive(true);
	}

	public void ButtonVillage()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		BattleInitData.returnToVillageHome = true;
		PostBattleClearManager.Instance.EnterVillage();
	}

	public void ButtonNext()
	{
		if (BattleUIManager.Instance() != null)
		{
			BattleUIManager.Instance().tapoutsideDetector.SetActive(true);
			BattleUIManager.Instance().FadeInBattleOptions();
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Initialize sets m_Initialized before activating, so the Awake that activation may trigger
	/// keeps the panel shown; any other first activation hides it.
	/// </summary>
	private void Awake()
	{
		if (!m_Initialized)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Subscribed only while active and removed on disable, so a hidden panel gets no rank updates.
	/// </summary>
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

	/// <summary>
	/// Uses m_FloorIndex from Initialize, so after a floor-completing battle it lists the rewards
	/// of the floor just finished.
	/// </summary>
	public void ButtonReward()
	{
		//This works exactly the same as the ItemList, we're just telling the tooltip to get the floor reward data instead.
		RewardTooltip.Get().OpenTooltip(DraftDungeonManager.Instance.GetFloorItems(m_FloorIndex, false), null, "TXT_UI_QuickLoot_PossibleRewards");
	}
}
