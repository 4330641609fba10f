/*
 * Sets up one leaderboard marker for a draft dungeon. It moves the panel onto a target transform
 * and colours it for the local player, a record holder or anyone else. It shows how many players
 * share the spot, as stacked copies or an "x" count, and fills in the avatar and rank. Both
 * Initialize overloads go through InitInternal first, which also creates the avatar if none
 * exists, so the avatar calls after it have an object. The leaderboard reference stored there is
 * what ButtonLeaderBoard later opens.
 */
using System.Collections.Generic;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public partial class DraftDungeonPlayerPanel : MonoBehaviour
{
    /// <summary>
    /// players must hold at least one entry: its size sets the stack count, and for remote players
    /// the first entry supplies the avatar.
    /// </summary>
    public void Initialize(int rank, bool isPlayer, bool isBest, List<DungeonPlayer> players, RectTransform target, subMenu_DraftDungeonLeaderBoard leaderBoard)
    {
        InitInternal(players.Count, isPlayer, isBest, target, leaderBoard);

        if (isPlayer || isBest)
        {
            m_PlayerAvatar.SetupForLocalUser();
        }
        else
        {
            m_PlayerAvatar.SetupForRemoteUser(
                players[0].avatarClassID,
                null,
                players[0].vipPoints,
                86
            );
        }

        m_RankText.text = rank.ToString();

        // Rank 1 maps to icon 0. Ranks below 1 or past the end of the icon array hide the image,
        // while the rank text still shows.
        var rankIconIndex = rank - 1;
        if(rankIconIndex >= 0 && rankIconIndex < m_RankIcons.Length)
        {
            m_RankImage.gameObject.SetActive(true);
            m_RankImage.sprite = m_RankIcons[rankIconIndex];
        }
        else
        {
            m_RankImage.gameObject.SetActive(false);
        }
    }

    public void Initialize(RectTransform target, subMenu_DraftDungeonLeaderBoard leaderBoard)
    {
        // A count of 1 shows no stacked copies, and the rank text is left as it was.
        InitInternal(1, true, false, target, leaderBoard);
        m_PlayerAvatar.SetupForLocalUser();
        m_RankImage.gameObject.SetActive(false);
    }
    private void InitInternal(int count, bool isPlayer, bool isBest, RectTransform target, subMenu_DraftDungeonLeaderBoard leaderBoard)
    {
        transform.position = target.position;
        
        m_LeaderBoard = leaderBoard;

        if (isPlayer)
        {
            m_Arrow.color = ColorConstants.rankTeal;
            m_Border.color = ColorConstants.rankTeal;
            m_PlayerText.color = ColorConstants.rankTeal;
            LocUtil.LocalizeAndAssignText(m_PlayerText, Localize.TermModification.ToUpper, "TXT_UI_DraftDungeon_You");
            m_PlayerText.gameObject.SetActive(true);
        }
        else if (isBest)
        {
            m_Arrow.color = ColorConstants.skillNameYellow;
            m_Border.color = ColorConstants.skillNameYellow;
            m_PlayerText.color = ColorConstants.skillNameYellow;
            LocUtil.LocalizeAndAssignText(m_PlayerText, Localize.TermModification.ToUpper, "TXT_UI_DraftDungeon_Record");
            m_PlayerText.gameObject.SetActive(true);        
        }
        else
        {
            m_Arrow.color = Color.white;
            m_Border.color = Color.white;
            m_PlayerText.gameObject.SetActive(false);
        }

        // Shows count - 1 stacked copies when they fit, taking them from the start of m_Stack.
        // With 3 entries and count 2, length is 2, so only index 0 ends active. Count 1 hides all
        // and count 4 shows all. Count 5 switches to the text "x5" and leaves the stack as it was.
        if (count - 1 <= m_Stack.Length)
        {
            m_CountText.gameObject.SetActive(false);
            var length = m_Stack.Length - (count - 1);
            for (int i = 0; i < m_Stack.Length; i++)
            {
                m_Stack[m_Stack.Length - i - 1].gameObject.SetActive(i >= length);
            }
        }
        else
        {
            m_CountText.gameObject.SetActive(true);
            m_CountText.text = "x" + count;
        }

        CreateAvatar();
    }

    private void CreateAvatar()
    {
        if(m_PlayerAvatar == null)
        {
            m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
        }
    }

    public void ButtonLeaderBoard()
    {
        m_LeaderBoard.gameObject.SetActive(true);
        m_LeaderBoard.SetUp(false);
    }
}
