/*
 * Fills one scroll-list row for a raid event team from RaidEventScrollBoxTeamData and handles
 * clicks on it. Setup stores the data and then runs each section setup in turn; all of them read
 * m_TeamData, and most treat Units[0] as the team's owner. The vote buttons change the event data
 * locally, send the vote through RaidEventManager and redraw the counts at once.
 * m_WaitingForVoteResponse blocks any further vote until OnVoteComplete clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_RaidEventTeam : MonoBehaviour, ScrollBox2ListItem<RaidEventScrollBoxTeamData>
{
    /// <summary>
    /// Setup can run again on the same row, since it clears the previous avatar and portraits, so
    /// the vote listeners are wired here only once.
    /// </summary>
    private void Awake()
    {
        m_UpvoteButton.onClick.AddListener(OnUpvoteButtonClicked);
        m_DownvoteButton.onClick.AddListener(OnDownvoteButtonClicked);
    }

    public void Setup(RaidEventScrollBoxTeamData teamData)
    {
        // On null or empty Units the old m_TeamData and visuals stay as they were, because later
        // steps index Units[0].
        if(teamData.Units == null || teamData.Units.Count == 0)
        {
            return;
        }

        m_TeamData = teamData;

        // background
        m_BackgroundImage.SetSprite(m_TeamData.BackgroundSpriteName);

        // power
        SetupPowerText();

        // placement
        SetupPlacement();

        // avatar
        SetupAvatar();

        // user info
        SetupUserInfo();

        // team
        SetupTeam();

        // votes
        SetupVotes();
    }

    private void SetupPowerText()
    {
        m_PowerText.text = m_TeamData.TotalPower.ToString();
        // The color is set only for unqualified teams; a qualified team's text keeps whatever
        // color it already has.
        if(!m_TeamData.QualifiedForEvent)
        {
            m_PowerText.color = Color.white;
        }
    }

    private void SetupPlacement()
    {
        // Placement is zero-based, and the sprite index is clamped. For example, placement 0 gives
        // sprite 1, and placement 5 gives min(4, 6) = 4, so every place from fourth on shares one
        // sprite. The text shows the one-based place without a clamp.
        int placementIndex = Mathf.Min(4, m_TeamData.Placement + 1);
        string placementSpriteName = string.Format(PLACEMENT_IMAGE_FORMAT, placementIndex);

        m_PlacementImage.SetSprite(placementSpriteName);
        m_PlacementText.text = (m_TeamData.Placement + 1).ToString();

        m_PlacementText.color = m_TeamData.QualifiedForEvent ? Color.white : ColorConstants.textRed;
    }

    private void SetupAvatar()
    {
        // The earlier avatar is removed before a new one is made, so repeated setups don't stack
        // avatars under m_AvatarParent.
        if(m_PlayerAvatar != null)
        {
            Destroy(m_PlayerAvatar.gameObject);
        }

        m_PlayerAvatar = PlayerAvatar.Instantiate(m_AvatarParent);

        // If the team owner is the local user, the avatar is drawn from local data; otherwise it
        // is built from the unit's own fields.
        if(m_TeamData.Units[0].UserID == BlitzHelper.currentUser.ID)
        {
            m_PlayerAvatar.SetupForLocalUser(true, OnAvatarClicked);
        }
        else
        {
            m_PlayerAvatar.SetupForRemoteUser(m_TeamData.Units[0].AvatarID, m_TeamData.Units[0].UserLevel, m_TeamData.Units[0].VipPoints, 86, OnAvatarClicked);
        }

        if(!m_TeamData.QualifiedForEvent)
        {
            UIDesaturater.SetDesaturated(m_PlayerAvatar.gameObject, true);
        }
    }

    private void SetupUserInfo()
    {
        // name
        m_NameText.text = GameUtil.DecodeNonAsciiString(m_TeamData.Units[0].UserName);

        // rank
        GuildMember guildMemberData = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_TeamData.Units[0].UserID);
        // The owner is looked up in the local user's guild, and no match shows the former-member
        // text.
        if(guildMemberData != null)
        {
            m_RankText.text = Guild.GetRankNameForRank((int)guildMemberData.MemberRank);
        }
        else
        {
            m_RankText.text = LocUtil.Localize("TXT_SCRIPTS_UI_FormerGuildMember");
        }
    }

    private void SetupTeam()
    {
        // destroy any existing portraits from previous setup
        for(int i = 0; i < m_HeroPortraitParent.childCount; i++)
        {
            Transform child = m_HeroPortraitParent.GetChild(i);
            if(child.gameObject == m_HeroPortraitPrefab)
            {
                continue;
            }

            GameObject.Destroy(child.gameObject);
        }

        // The template is activated so that its clones start active, then deactivated again so it
        // stays hidden itself.
        m_HeroPortraitPrefab.SetActive(true);
        for(int i = 0; i < m_TeamData.Units.Count; i++)
        {
            // instantiate hero portrait
            GameObject heroPortrait = GameObject.Instantiate(m_HeroPortraitPrefab, m_HeroPortraitParent, false);

            // setup
            Character character = m_TeamData.Units[i].ToCharacter();

            SimpleCharacterPortrait portrait = heroPortrait.GetComponent<SimpleCharacterPortrait>();
            portrait.InitializeCharacter(character);

            Button button = heroPortrait.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            // The lambda captures this iteration's local character, so each portrait opens its own
            // hero.
            button.onClick.AddListener(()=>
            {
                OnPortraitClicked(character);
            });

            if(!m_TeamData.QualifiedForEvent)
            {
                UIDesaturater.SetDesaturated(heroPortrait, true);
            }
        }
        m_HeroPortraitPrefab.SetActive(false);
    }

    private void SetupVotes()
    {
        int userID = m_TeamData.GetUserID();
        int localUserVote = m_TeamData.EventData.GetLocalUserVoteForUser(m_TeamData.EventPhase, userID);

        // The sign of the local vote picks the container to show; a vote of 0 hides both.
        m_UpvoteStateContainer.SetActive(localUserVote > 0);
        m_DownvoteStateContainer.SetActive(localUserVote < 0);

        int upvoteCount = m_TeamData.EventData.GetUpVoteCountForUser(m_TeamData.EventPhase, userID);
        int downvoteCount = m_TeamData.EventData.GetDownVoteCountForUser(m_TeamData.EventPhase, userID);

        m_UpvoteText.text = upvoteCount.ToString();
        m_DownvoteText.text = downvoteCount.ToString();
    }

    private void OnPortraitClicked(Character character)
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
        {
            menu.Setup(character, false);
        });
    }

    private void OnAvatarClicked()
    {
        int userID = m_TeamData.Units[0].UserID;
        VillageManager.Instance.OpenPlayerProfile(userID);
    }

    private void OnUpvoteButtonClicked()
    {
        if(m_WaitingForVoteResponse)
        {
            return;
        }
        
        int votedUserID = m_TeamData.GetUserID();
        int voterUserID = BlitzHelper.currentUser.ID;
        int localUserVote = m_TeamData.EventData.GetLocalUserVoteForUser(m_TeamData.EventPhase, votedUserID);

        // The button toggles: it casts 1, or 0 if the user has already upvoted. From a downvote
        // (-1) it casts 1, which replaces the downvote.
        int voteToCast = 1;
        if(localUserVote > 0) // already upvoted, remove the vote
        {
            voteToCast = 0;
        }

        // Local data is updated before the request, so SetupVotes shows the new state without
        // waiting for the server.
        m_WaitingForVoteResponse = true;
        m_TeamData.EventData.UpdateVote(m_TeamData.EventPhase, voterUserID, votedUserID, voteToCast);
        RaidEventManager.Instance.CastVote(m_TeamData.EventData.EventID, m_TeamData.EventPhase, votedUserID, voteToCast, OnVoteComplete);
        SetupVotes();
    }

    private void OnDownvoteButtonClicked()
    {
        if(m_WaitingForVoteResponse)
        {
            return;
        }

        int votedUserID = m_TeamData.GetUserID();
        int voterUserID = BlitzHelper.currentUser.ID;
        int localUserVote = m_TeamData.EventData.GetLocalUserVoteForUser(m_TeamData.EventPhase, votedUserID);

        // This mirrors the upvote: it casts -1, or 0 to clear an existing downvote.
        int voteToCast = -1;
        if (localUserVote < 0) // already downvoted, remove the vote
        {
            voteToCast = 0;
        }

        m_WaitingForVoteResponse = true;
        m_TeamData.EventData.UpdateVote(m_TeamData.EventPhase, voterUserID, votedUserID, voteToCast);
        RaidEventManager.Instance.CastVote(m_TeamData.EventData.EventID, m_TeamData.EventPhase, votedUserID, voteToCast, OnVoteComplete);
        SetupVotes();
    }

    private void OnVoteComplete()
    {
        // Only the flag is cleared; the counts were already redrawn when the vote was cast.
        m_WaitingForVoteResponse = false;
    }
}
