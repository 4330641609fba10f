/*
 * Lays out one draft dungeon leaderboard entry: the panel moves to a target's position, colours
 * its arrow, border and label for the local player, the best record or anyone else, shows card
 * images or an "xN" label for the number of players, and picks a rank icon. Both Initialize
 * overloads start with InitInternal, which creates the avatar they then configure, so that order
 * must hold.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using ServerObjects;

public class DraftDungeonPlayerPanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_PlayerAvatarContainer = null;
    [SerializeField]
    private Text m_RankText = null;
    [SerializeField]
    private Image[] m_Stack = new Image[4];
    [SerializeField]
    private Text m_CountText = null;
    [SerializeField]
    private Text m_PlayerText = null;
    [SerializeField]
    private Image m_Arrow = null;
    [SerializeField]
    private Image m_Border = null;
    [SerializeField]
    private Image m_RankImage = null;
    [SerializeField]
    private Sprite[] m_RankIcons = new Sprite[3];

    private RectTransform m_Target = null;
    private PlayerAvatar m_PlayerAvatar = null;
    private subMenu_DraftDungeonLeaderBoard m_LeaderBoard = null;

    /// <summary>
    /// When neither isPlayer nor isBest is set, players[0] supplies the avatar class and VIP
    /// points, so players must not be empty then; its Count drives the card stack either way.
    /// </summary>
    public void Initialize(
        int rank,
        bool isPlayer,
        bool isBest,
        List<DungeonPlayer> players,
        RectTransform target,
        subMenu_DraftDungeonLeaderBoard leaderBoard)
    {
        InitInternal(
            players.Count,
            isPlayer,
            isBest,
            target,
            leaderBoard);

        if (isPlayer || isBest)
        {
            m_PlayerAvatar.SetupForLocalUser(false);
        }
        else
        {
            m_PlayerAvatar.SetupForRemoteUser(
                players[0].avatarClassID,
                null,
                players[0].vipPoints,
                86);
        }

        m_RankText.text = rank.ToString();
        // Ranks count from 1, so rank 1 takes m_RankIcons[0]; rank 0 or a rank past the icon count
        // hides the image, e.g. rank 4 with three icons gives index 3 and no icon.
        int iconIndex = rank - 1;
        if (iconIndex >= 0 && iconIndex < m_RankIcons.Length)
        {
            m_RankImage.gameObject.SetActive(true);
            m_RankImage.sprite = m_RankIcons[iconIndex];
        }
        else
        {
            m_RankImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up the local player alone: count 1 hides every card and no rank icon shows, while
    /// m_RankText keeps its earlier value.
    /// </summary>
    public void Initialize(
        RectTransform target,
        subMenu_DraftDungeonLeaderBoard leaderBoard)
    {
        InitInternal(
            1,
            true,
            false,
            target,
            leaderBoard);

        m_PlayerAvatar.SetupForLocalUser(false);

        m_RankImage.gameObject.SetActive(false);
    }

    private void InitInternal(
        int count,
        bool isPlayer,
        bool isBest,
        RectTransform target,
        subMenu_DraftDungeonLeaderBoard leaderBoard)
    {
        transform.position = target.position;
        m_LeaderBoard = leaderBoard;

        // isPlayer wins over isBest when both are set.
        if (isPlayer)
        {
            m_Arrow.color = ColorConstants.rankTeal;
            m_Border.color = ColorConstants.rankTeal;
            m_PlayerText.color = ColorConstants.rankTeal;
            LocUtil.LocalizeAndAssignText(
                m_PlayerText,
                Localize.TermModification.ToUpper,
                "TXT_UI_DraftDungeon_You");
            m_PlayerText.gameObject.SetActive(true);
        }
        else if (isBest)
        {
            m_Arrow.color = ColorConstants.skillNameYellow;
            m_Border.color = ColorConstants.skillNameYellow;
            m_PlayerText.color = ColorConstants.skillNameYellow;
            LocUtil.LocalizeAndAssignText(
                m_PlayerText,
                Localize.TermModification.ToUpper,
                "TXT_UI_DraftDungeon_Record");
            m_PlayerText.gameObject.SetActive(true);
        }
        else
        {
            m_Arrow.color = Color.white;
            m_Border.color = Color.white;
            m_PlayerText.gameObject.SetActive(false);
        }

        // Card i is shown when i < count - 1, for up to m_Stack.Length cards; past that the cards
        // keep their last state and the label appears instead. With four cards: count 3 shows
        // m_Stack[0] and m_Stack[1], count 5 shows all four, and count 6 shows "x6".
        if (count - 1 <= m_Stack.Length)
        {
            m_CountText.gameObject.SetActive(false);
            // Every card is set, so a reused panel shows again any cards hidden by an earlier call.
            int hiddenCount = m_Stack.Length - (count - 1);
            for (int i = 0; i < m_Stack.Length; ++i)
            {
                m_Stack[m_Stack.Length - i - 1].gameObject.SetActive(i >= hiddenCount);
            }
        }
        else
        {
            m_CountText.gameObject.SetActive(true);
            m_CountText.text = "x" + count;
        }

        CreateAvatar();
    }

    /// <summary>
    /// Created only once, so a reused panel reconfigures the same avatar.
    /// </summary>
    private void CreateAvatar()
    {
        if (m_PlayerAvatar == null)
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
