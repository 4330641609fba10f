/*
 * Builds the PVP and tournament battle-result screen. It works out trophy and rank changes for the
 * player and opponent, fills up to three reward slots, and plays victory or defeat spawn and
 * despawn sequences sized to how many slots were used. Both public entry points set the score
 * fields and may claim slots first, then hand off to PlaySequenceInternal. That method adds
 * battle-end items from the server response and picks the spawn sequence from the shared slot
 * counter. Final numbers stay blank until UpdateValuesEvent writes them. ButtonOkay plays the
 * matching despawn sequence and, on a second press, leaves for the village.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using I2.Loc;

public partial class RewardSequencePVP2 : MonoBehaviour
{
    // ------------------------------------------------------------------------

    private static int[] BattleEndItems
    {
        // Loads the list once from the server property, parsed as a JSON integer array, and caches
        // it in m_BattleEndItems for later reads.
        get
        {
            if (m_BattleEndItems == null)
            {
                var battleEndItemsString = GSProperties.ByIdAsString("pvp battle end items");
                m_BattleEndItems = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(battleEndItemsString);
            }

            return m_BattleEndItems;
        }
    }

    /// <summary>
    /// Linear scan of the cached list; returns true only when itemID appears in it.
    /// </summary>
    public static bool IsBattleEndItem(int itemID)
    {
        for (int i = 0; i < BattleEndItems.Length; i++)
        {
            if (BattleEndItems[i] == itemID)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns true as soon as one added item has an ID outside the battle-end list. A null or
    /// empty itemsAdded array, or one holding only battle-end items, gives false. For example, with
    /// a list of {7, 9} and added IDs {7, 4}, the second item makes it true.
    /// </summary>
    public static bool HasNonBattleEndItems(ServerObjects.ServerObj_Response respObj)
    {
        if (respObj.itemsAdded == null)
        {
            return false;
        }

        for (int i = 0; i < respObj.itemsAdded.Length; i++)
        {
            bool isBattleEndItem = false;
            for (int j = 0; j < BattleEndItems.Length; j++)
            {
                if (respObj.itemsAdded[i].itemID == BattleEndItems[j])
                {
                    isBattleEndItem = true;
                    break;
                }
            }

            if (!isBattleEndItem)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lazily filled cache behind BattleEndItems; null until the first read.
    /// </summary>
    private static int[] m_BattleEndItems;

    private static readonly int[] BATTLE_END_ITEM_REWARDS = new int[] { 500000, 500011 };
    /// <summary>
    /// Players using this language see no subtitle under the victory or defeat heading.
    /// </summary>
    private static readonly string UNSUBTITLED_LANGUAGE = "English (United States)";

    /// <summary>
    /// Hands out the next slot by bumping the shared counter first. The first call gives slot 1,
    /// the second gives slot 2, and every later call gives slot 3, so a fourth reward overwrites
    /// what the third wrote. The counter is not reset here, so it also records how many rewards
    /// were placed, which later picks the spawn and despawn variants.
    /// </summary>
    private RewardSlot GetRewardSlot()
    {
        ++m_BattleEndRewardCount;

        switch (m_BattleEndRewardCount)
        {
            case 1:
            {
                return m_RewardSlot1;
            }
            case 2:
            {
                return m_RewardSlot2;
            }
            default:
            {
                // Note that third place is our default, so we don't check for it.
                return m_RewardSlot3;
            }
        }
    }

    public void PlaySequence(ServerObjects.ServerObj_Response respObj, Brawl brawl, bool playerWin)
    {
        // The trophy delta compares the user's current total with the pre-battle total: 1230 now
        // and 1200 before gives +30.
        m_PlayerTrophies = BlitzHelper.currentUser.pvpTrophies;
        m_PlayerTrophyDelta = BlitzHelper.currentUser.pvpTrophies - BattleInitData.playerTrophies;

        // Rank deltas are new rank minus starting rank, and UpdateValuesEvent shows a negative
        // delta with the up arrow. If the user is missing from the brawl, the starting rank is
        // kept and the delta is zero.
        BrawlUser brawlUser = brawl.UserByID(BlitzHelper.currentUser.ID);
        if (brawlUser != null)
        {
            m_PlayerRank = brawlUser.rank;
            m_PlayerRankDelta = brawlUser.rank - BattleInitData.playerBrawlRank;
        }
        else
        {
            m_PlayerRank = BattleInitData.playerBrawlRank;
            m_PlayerRankDelta = 0;
        }

        BrawlUser brawlOpponent = brawl.UserByID(BattleInitData.pvpOpponentData.userID);
        if (brawlOpponent != null)
        {
            m_OpponentRank = brawlOpponent.rank;
            m_OpponentRankDelta = brawlOpponent.rank - BattleInitData.opponentBrawlRank;
        }
        else
        {
            m_OpponentRank = BattleInitData.opponentBrawlRank;
            m_OpponentRankDelta = 0;
        }
        
        // The defeated-enemy count takes the first slot, but only its quantity text is set here;
        // the slot's image and label are left as they are.
        if (BattleManager.Instance().defeatedEnemies.Count > 0)
        {
            LocUtil.AssignText(GetRewardSlot().m_QuantityText, GameUtil.FormatNumber(BattleManager.Instance().defeatedEnemies.Count));
        }

        // false selects the non-tournament trophy icon; PlayTournamentSequence passes true.
        m_PlayerTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(false), false);
        m_OpponentTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(false), false);
        
        PlaySequenceInternal(respObj, playerWin);
    }
    
    public void PlayTournamentSequence(ServerObjects.ServerObj_Response respObj, bool playerWin)
    {
        // Defaults are set before the response is read, so a missing tournament event or an error
        // code leaves the pre-battle values and zero deltas on screen.
        m_PlayerTrophies = BattleInitData.playerTrophies;
        m_PlayerTrophyDelta = 0;
        m_PlayerRank = BattleInitData.playerBrawlRank;
        m_PlayerRankDelta = 0;
        m_OpponentRank = 0;
        m_OpponentRankDelta = 0;

        if (respObj.tournamentEvent != null && respObj.errorCode == ErrorCodes.OK)
        {
            m_PlayerTrophies = respObj.tournamentEvent.personalTrophies;
            m_PlayerTrophyDelta = respObj.tournamentEvent.personalTrophies - BattleInitData.playerTrophies;
            m_PlayerRank = respObj.tournamentEvent.personalRank;
            m_PlayerRankDelta = respObj.tournamentEvent.personalRank - BattleInitData.playerBrawlRank;
            // The opponent's rank delta stays zero here; only the rank itself is read from the
            // response.
            m_OpponentRank = respObj.tournamentEvent.opponentRank;

            // Trophies for your guild.
            if (respObj.tournamentEvent.guildTrophiesChange != 0)
            {
                // A non-zero guild trophy change claims the next slot, which gets the guild label
                // and the tournament trophy icon.
                RewardSlot rewardSlot = GetRewardSlot();

                LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(respObj.tournamentEvent.guildTrophiesChange));
                rewardSlot.m_RewardImage.SetSprite(UI.Util.GetPVPTrophyIcon(true), false);
                rewardSlot.m_RewardText.text = LocUtil.Localize("TXT_UI_Village_Guild");
            }
        }

        // Rewards (soft currencies).
        if (respObj.curAdded != null)
        {
            // The break at the end of the first pass means only the first currency entry is shown,
            // however many the server sent.
            for (int i = 0; i < respObj.curAdded.Length; i++)
            {
                ServerObjects.currAddedObj currAdded = respObj.curAdded[i];

                RewardSlot rewardSlot = GetRewardSlot();
                LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(currAdded.amount));
                rewardSlot.m_RewardImage.SetSprite(UI.Util.GetCurrencyIconPath(currAdded.currencyType), false);
                break;
            }
        }

        m_PlayerTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(true), false);
        m_OpponentTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(true), false);
        
        PlaySequenceInternal(respObj, playerWin);
    }
    
    /// <summary>
    /// Shared tail of both entry points. It expects the score fields and any already claimed slots
    /// to be set, then fills names and starting values, adds battle-end items, plays the spawn
    /// sequence and prepares the progression tracker.
    /// </summary>
    private void PlaySequenceInternal(ServerObjects.ServerObj_Response respObj, bool playerWin)
    {
        gameObject.SetActive(true);
        
        m_Victory = playerWin;

        // For the unsubtitled language both subtitles are hidden; otherwise only the one matching
        // the outcome shows.
        if (Core.Str.Equals(LocalizationManager.CurrentLanguage, UNSUBTITLED_LANGUAGE))
        {
            m_DefeatSubtitleText.gameObject.SetActive(false);
            m_VictorySubtitleText.gameObject.SetActive(false);
        }
        else
        {
            m_DefeatSubtitleText.gameObject.SetActive(!m_Victory);
            m_VictorySubtitleText.gameObject.SetActive(m_Victory);
        }

        LocUtil.AssignText(m_PlayerNameText, BlitzHelper.currentUser.GetUsername());
        LocUtil.AssignText(m_PlayerGuildNameText, Core.Str.EMPTY);
        // These are starting values only: the change texts and ranks stay blank and the arrows
        // stay hidden until UpdateValuesEvent fills in the final numbers.
        LocUtil.AssignText(m_PlayerTrophyText, BattleInitData.playerTrophies.ToString());
        LocUtil.AssignText(m_PlayerTrophyChangeText, Core.Str.EMPTY);
        LocUtil.AssignText(m_PlayerRankText, Core.Str.EMPTY);
        LocUtil.AssignText(m_PlayerRankChangeText, Core.Str.EMPTY);
        // A rising rank number is a worse placing, so a positive rank delta is red and zero or
        // negative is green. A trophy loss is red, and a gain or zero is green.
        m_PlayerRankChangeText.color = (m_PlayerRankDelta > 0 ? ColorConstants.pvpDefeatRed : ColorConstants.pvpVictoryGreen);
        m_PlayerTrophyChangeText.color = (m_PlayerTrophyDelta < 0 ? ColorConstants.pvpDefeatRed : ColorConstants.pvpVictoryGreen);
        m_PlayerRankUpArrow.SetActive(false);
        m_PlayerRankDownArrow.SetActive(false);

        // An empty opponent name falls back to the localized unknown-user text; otherwise the
        // stored name is decoded before display.
        LocUtil.AssignText(m_OpponentNameText, !Core.Str.IsEmpty(BattleInitData.pvpOpponentData.username) ? GameUtil.DecodeNonAsciiString(BattleInitData.pvpOpponentData.username) : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser);
        LocUtil.AssignText(m_OpponentGuildNameText, Core.Str.EMPTY);
        LocUtil.AssignText(m_OpponentTrophyText, BattleInitData.pvpOpponentData.numTrophies.ToString());
        LocUtil.AssignText(m_OpponentRankText, Core.Str.EMPTY);
        // The opponent's rank colour treats zero as red, unlike the player's rank colour above.
        m_OpponentRankChangeText.color = (m_OpponentRankDelta >= 0 ? ColorConstants.pvpDefeatRed : ColorConstants.pvpVictoryGreen);
        LocUtil.AssignText(m_OpponentRankChangeText, Core.Str.EMPTY);
        m_OpponentRankUpArrow.SetActive(false);
        m_OpponentRankDownArrow.SetActive(false);

        // Items
        if (respObj.itemsAdded != null)
        {
            // Each added item whose ID is on the battle-end list and exists in the item database
            // claims the next slot, after any slots the entry point already claimed. The break
            // only leaves the inner loop, so later items are still checked. Items with no database
            // entry are skipped.
            for (int i = 0; i < respObj.itemsAdded.Length; i++)
            {
                for (int j = 0; j < BattleEndItems.Length; j++)
                {
                    if (respObj.itemsAdded[i].itemID == BattleEndItems[j])
                    {
                        GSItem item = DB.ItemDB.GetItem(respObj.itemsAdded[i].itemID);
                        if (item != null)
                        {
                            RewardSlot rewardSlot = GetRewardSlot();
                            LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(respObj.itemsAdded[i].quantity));
                            rewardSlot.m_RewardImage.SetSprite(item.img, false);
                            break;
                        }
                    }
                }
            }
        }

        // The number of slots used picks the spawn sequence. Counts of 1 to 3 play the matching
        // variant, while zero, or any count above three, plays the plain sequence.
        if (m_Victory)
        {
            switch (m_BattleEndRewardCount)
            {
                case 3:
                {
                    m_VictorySpawn3Sequence.Play();
                    break;
                }
                case 2:
                {
                    m_VictorySpawn2Sequence.Play();
                    break;
                }
                case 1:
                {
                    m_VictorySpawn1Sequence.Play();
                    break;
                }
                default:
                {
                    m_VictorySpawnSequence.Play();
                    break;
                }
            }
        }
        else
        {
            switch (m_BattleEndRewardCount)
            {
                case 3:
                {
                    m_DefeatSpawn3Sequence.Play();
                    break;
                }
                case 2:
                {
                    m_DefeatSpawn2Sequence.Play();
                    break;
                }
                case 1:
                {
                    m_DefeatSpawn1Sequence.Play();
                    break;
                }
                default:
                {
                    m_DefeatSpawnSequence.Play();
                    break;
                }
            }
        }
        
        m_OkayButton.SetActive(true);

        // The tracker is built here but stays hidden until ShowProgressionEventTracker is called.
        SetupProgressionEventTracker(respObj);
    }

    [SerializeField] private RewardSlot m_RewardSlot1;
    [SerializeField] private RewardSlot m_RewardSlot2;
    [SerializeField] private RewardSlot m_RewardSlot3;
    /// <summary>
    /// Number of GetRewardSlot calls so far; it decides slot order and which spawn and despawn
    /// sequences play.
    /// </summary>
    private int m_BattleEndRewardCount;

    /// <summary>
    /// Final values computed by the entry points and written to screen by UpdateValuesEvent.
    /// </summary>
    private int m_PlayerTrophies;
    private int m_PlayerTrophyDelta;
    private int m_PlayerRank;
    private int m_PlayerRankDelta;

    private int m_OpponentRank;
    private int m_OpponentRankDelta;

    /// <summary>
    /// Creates at most one tracker, for the first pvp_kills progression event found in the
    /// dictionary's enumeration order. Keys that map to no schedule entry, or to another
    /// progression type, are skipped. A null dictionary creates none.
    /// </summary>
    private void SetupProgressionEventTracker(ServerObjects.ServerObj_Response response)
    {
        if (response.allProgressionEventProgress == null)
        {
            return;
        }

        foreach (KeyValuePair<string, ProgressionEventProgress> progression in response.allProgressionEventProgress)
        {
            // Show for the first active pvp event.
            ProgressionEvent progressionEvent = GSSchedule.GetSchedulableByItem<ProgressionEvent>(progression.Key);
            if (progressionEvent != null && progressionEvent.progressionType == GSProgressionEvent.ProgressionType.pvp_kills)
            {
                GameObject trackerObject = GameObject.Instantiate(m_ProgressionEventTrackerPrefab);
                trackerObject.transform.SetParent(m_ProgressionEventTrackerParent, false);
                // The prefab is parented without keeping its world position, then zeroed locally
                // so it sits exactly at the parent.
                trackerObject.transform.localPosition = Vector3.zero;

                m_ProgressionEventTracker = trackerObject.GetComponent<submenu_SummonerProgressionTracker>();
                m_ProgressionEventTracker.Initialize(progressionEvent);

                // Starts hidden; ShowProgressionEventTracker reveals it and ButtonOkay hides it
                // again.
                m_ProgressionEventTracker.HideImmediate();

                break;
            }
        }
    }

    public void ShowProgressionEventTracker()
    {
        if (m_ProgressionEventTracker != null)
        {
            // Does nothing when no pvp_kills event produced a tracker.
            m_ProgressionEventTracker.Show(true, submenu_SummonerProgressionTracker.DelayDuration.Immediate);
        }
    }

    public void ButtonOkay()
    {
        // There is an edge-case where the player gets disconnected shortly after battle end and is unable to press the OK button to continue, which then forces them to sack.
        // As a safety override, we forcefully clear out this post-battle sequence after double-pressing the OK button.
        if (m_OkayPressed)
        {
            // On a repeat press the village is entered at once. The rest of the method still runs,
            // replaying the button sound and the despawn sequence.
            SequenceEndEvent();
        }

        m_OkayPressed = true;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        
        if (m_Victory)
        {
            // The despawn variant mirrors the spawn choice, using the same slot count.
            switch (m_BattleEndRewardCount)
            {
                case 3:
                {
                    m_VictoryDespawn3Sequence.Play();
                    break;
                }
                case 2:
                {
                    m_VictoryDespawn2Sequence.Play();
                    break;
                }
                case 1:
                {
                    m_VictoryDespawn1Sequence.Play();
                    break;
                }
                default:
                {
                    m_VictoryDespawnSequence.Play();
                    break;
                }
            }
        }
        else
        {
            switch (m_BattleEndRewardCount)
            {
                case 3:
                {
                    m_DefeatDespawn3Sequence.Play();
                    break;
                }
                case 2:
                {
                    m_DefeatDespawn2Sequence.Play();
                    break;
                }
                case 1:
                {
                    m_DefeatDespawn1Sequence.Play();
                    break;
                }
                default:
                {
                    m_DefeatDespawnSequence.Play();
                    break;
                }
            }
        }

        if (m_ProgressionEventTracker != null)
        {
            m_ProgressionEventTracker.Hide();
        }
    }

    /// <summary>
    /// Leaves the result screen by entering the village; ButtonOkay also calls this on its second
    /// press.
    /// </summary>
    public void SequenceEndEvent()
    {
        Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }

    public void UpdateValuesEvent()
    {
        LocUtil.AssignText(m_PlayerTrophyText, m_PlayerTrophies.ToString());
        // Non-negative deltas get a leading plus, so 0 shows "+0" and -15 shows "-15".
        LocUtil.AssignText(m_PlayerTrophyChangeText, m_PlayerTrophyDelta < 0 ? m_PlayerTrophyDelta.ToString() : "+" + m_PlayerTrophyDelta.ToString());

        LocUtil.AssignText(m_PlayerRankText, m_PlayerRank.ToString());
        // The rank change is shown without its sign, and the arrow gives the direction. A delta of
        // -3 shows "3" with the up arrow, +2 shows "2" with the down arrow, and 0 shows "0" with
        // neither arrow.
        LocUtil.AssignText(m_PlayerRankChangeText, Mathf.Abs(m_PlayerRankDelta).ToString());
        m_PlayerRankUpArrow.SetActive(m_PlayerRankDelta < 0);
        m_PlayerRankDownArrow.SetActive(m_PlayerRankDelta > 0);

        LocUtil.AssignText(m_OpponentRankText, m_OpponentRank.ToString());
    }
}
