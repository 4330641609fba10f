using System;
using System.Linq;
using System.Text;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ServerObjects;
using Core;


public partial class EventMenu<T> : GameMenu, IGameMenu where T : class, ISchedulable
{
    /// <summary>
	/// Constructor
	/// </summary>
	public EventMenu()
    {
		m_LinkedEvents = new System.Collections.Generic.Dictionary<GSSchedule.EventType, System.Collections.Generic.List<ISchedulable>>();
        m_BonusCharacterList = new System.Collections.Generic.List<BonusCharacterButton>();
        m_EventPointRulesData = new System.Collections.Generic.List<GSEventPointRules>();
        m_BrawlTierRulesData = new System.Collections.Generic.List<GSEventPointRules>();
        // Starts at Int32.MaxValue so the first UpdateTimer call always differs from it and writes
        // the countdown text.
        m_LastSecsRemaining = Int32.MaxValue;
    }

    /// <summary>
    /// Initializes this instance for the given item and activates it.
    /// </summary>
    public void Setup(T schedulable)
    {
        if (schedulable == null)
        {
            Debug.LogError("the Schedulable is null");
            return;
        }

        m_Event = schedulable;
        m_LastState = schedulable.schedule.state;
        // Every event that shares this linkingId is grouped by event type. The event itself may be
        // in the result too, and duplicates of a type stack in the same list.
        System.Collections.Generic.List<ISchedulable> links = GSSchedule.ByLinkID(m_Event.schedule.linkingId);
        for (int i = 0; i < links.Count; i++)
        {
            ISchedulable link = links[i];
            // Setup adds to this dictionary without clearing it, so calling Setup twice on one
            // instance would add every link twice.
            if (!m_LinkedEvents.ContainsKey(link.schedule.event_type))
            {
                m_LinkedEvents.Add(link.schedule.event_type, new System.Collections.Generic.List<ISchedulable>());
            }

            m_LinkedEvents[link.schedule.event_type].Add(link);
        }

        m_Event.MarkSeen();

        // Create instance of background
        if (m_BackgroundLocator != null && !Core.Str.IsEmpty(m_Event.MainBackgroundImage))
        {
            GameObject backgroundTemplate = DMBundleUtil.LoadAsset<GameObject>(m_Event.MainBackgroundImage);
            if (backgroundTemplate != null)
            {
                // Check the sprites' sizes
                bool isWithinSizeRestrictions = true;
                string nameOfElementNotInRange = null;
                // Any single child Image over the size limit stops the whole background from being
                // instantiated; only the first offending sprite's name is logged.
                Image[] imagesOnBackground = backgroundTemplate.GetComponentsInChildren<Image>();
                for (int i = 0; i < imagesOnBackground.Length; ++i)
                {
                    if (!MemoryWarningManager.MeetsSizeRestrictions(imagesOnBackground[i]))
                    {
                        isWithinSizeRestrictions = false;
                        nameOfElementNotInRange = imagesOnBackground[i].sprite.name;
                        break;
                    }
                }

                if (isWithinSizeRestrictions) 
                {
                    GameObject bgForeground = UnityEngine.Object.Instantiate(backgroundTemplate);
                    bgForeground.transform.SetParent(m_BackgroundLocator, false);
                }
                else
                {
                    Debug.LogError(
                        Core.Str.Build(
                            "EventMenu.Setup: The sprite with name \"",
                            nameOfElementNotInRange,
                            "\" on the event background with name \"",
                            backgroundTemplate.name,
                            ", failed to meet size resrictions"));
                }
            }
            else
            {
                Debug.LogError(Core.Str.Build(name, " EventMenu.Setup() Cannot find background ", m_Event.MainBackgroundImage));
            }
        }

        // Get all links
        m_EventLinks = GetComponentsInChildren<IEventLink>(true);

        // Set top and Event Specific background
        if (m_ActionButtonImage != null)
        {
            if (Core.Str.IsEmpty(m_Event.ActionButtonImage))
            {
                m_ActionButtonImage.gameObject.SetActive(false);
            }
            else
            {
                m_ActionButtonImage.SetSprite(m_Event.ActionButtonImage);
                m_ActionButtonImage.gameObject.SetActive(true);
            }
        }

        if (m_Header != null)
        {
            if (!Core.Str.IsEmpty(m_Event.Title))
            {
                LocUtil.LocalizeAndAssignText(m_Header, I2.Loc.Localize.TermModification.ToUpper, m_Event.Title);
            }
        }

        if (m_Desc != null)
        {
            if (!Core.Str.IsEmpty(m_Event.Desc))
            {
                if (m_Event.schedule.UserMeetsLevelRequirements())
                {
                    LocUtil.LocalizeAndAssignText(m_Desc, m_Event.Desc + m_Event.schedule.DescSuffix);
                }
                else
                {
                    LocUtil.LocalizeAndAssignText(m_Desc, m_Event.Desc + GSSchedule.LowLevelSuffix);
                }
            }
        }

        if (m_InfoButton != null)
        {
            if (Core.Str.IsEmpty(m_Event.InfoTooltipID))
            {
                m_InfoButton.gameObject.SetActive(false);
            }
            else
            {
                m_InfoButton.OnClick.AddListener(OnInfoButtonClicked);
                if (!string.IsNullOrEmpty(m_Event.InfoTooltipID))
                {
                    m_InfoButton.SetTooltip(m_Event.InfoTooltipID);
                }

                m_InfoButtonTween = m_InfoButton.GetComponent<Tweening.ScaleTween>();
                if (m_InfoButtonTween != null)
                {
                    // A stored 1 means the info button was already tapped for this scheduleItemID,
                    // so the attention tween stays stopped.
                    if (BlitzPlayerPrefs.GetInt(GetInfoButtonPrefsKey(), 0) == 1)
                    {
                        m_InfoButtonTween.Stop();
                    }
                    else
                    {
                        m_InfoButtonTween.PlayForward();
                    }
                }
            }
        }
        GSEventPointRules.RuleType[] types = new[]
            {
                GSEventPointRules.RuleType.HeroSurvives, GSEventPointRules.RuleType.HasHero,
                GSEventPointRules.RuleType.HasAffinity, GSEventPointRules.RuleType.HasRarity, GSEventPointRules.RuleType.HasRace, GSEventPointRules.RuleType.BrawlTier, GSEventPointRules.RuleType.TrophyCountExponential
            };
        var eventpointRulesData = GSEventPointRules.GetEventRulesByType(m_Event.schedule.scheduleItemID, types);
        m_EventPointRulesData = new System.Collections.Generic.List<GSEventPointRules>(eventpointRulesData);
        // Sort List, check if there is a brawl tier rule, so it will be added to the end
        m_BrawlTierRulesData = m_EventPointRulesData.FindAll(match => match.Rule == GSEventPointRules.RuleType.BrawlTier);
        // Only the first brawl tier rule is kept in the display list; one button then shows every
        // brawl tier rule from m_BrawlTierRulesData, so the tier rules take a single slot at the
        // end.
        GSEventPointRules brawlTierRule = m_EventPointRulesData.Find(match => match.Rule == GSEventPointRules.RuleType.BrawlTier);
        // After this removal, if any brawl tier rule exists, the last entry of
        // m_EventPointRulesData is the only one with RuleType.BrawlTier, and
        // SetupBonusCharacterList relies on that.
        m_EventPointRulesData.RemoveAll(match => match.Rule == GSEventPointRules.RuleType.BrawlTier);
        if (brawlTierRule != null)
        {
            m_EventPointRulesData.Add(brawlTierRule);
        }
        // The pre-spawned buttons are reused first; CreateBonusCharacterItems only instantiates
        // the shortfall. For example, 3 pre-spawned buttons and 5 rules create 2 more.
        m_BonusCharacterList = new System.Collections.Generic.List<BonusCharacterButton>(m_PreSpawnedCharacterRules);
        gameObject.SetActive(true);

        // FinishSetup reads m_EventPointRulesData and m_BonusCharacterList, so both must be filled
        // before it runs. OnSetUp comes after it so subclasses see a fully set-up menu.
        FinishSetup();
        OnSetUp();

        // Setup the event specific limks
        for (int i = 0; i < links.Count; i++)
        {
            ISchedulable link = links[i];
            for (int j = 0; j < m_EventLinks.Length; j++)
            {
                if (m_EventLinks[j].eventType == link.GetType())
                {
                    m_EventLinks[j].SetupLinkObject(link);
                }
            }
        }
    }

	/// <summary>
	/// OverWrite the OnSetUp so that extended classes can do some final setup after their main instance has been setup
	/// </summary>
	protected virtual void OnSetUp()
	{

	}

    /// <summary>
    /// Complete setup
    /// </summary>
    private void FinishSetup()
    {
        // Setup phases.
        UpdateTimer();
        ChangePopupStateForPhase(m_Event.schedule.state);
        SetupBonusCharacterList();
		// A StoryId of -1 means there is no story. A story whose hideKey the user already has is
		// not replayed.
		int storyId = m_Event.schedule.StoryId;
		if (storyId != -1) {
			var zstory = DB.StoryDB.ByID (storyId);
			if (zstory != null && !BlitzHelper.currentUser.HasKey (zstory.hideKey)) {
                VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
                // PlayingStory stays true until the popup's completion callback fires inside
                // PlayStory.
                PlayingStory = true;
				StartCoroutine (PlayStory (zstory));
			}
		}
    }

    /// <summary>
    /// Sets up the bonus character list with all bonus points data
    /// </summary>
    private void SetupBonusCharacterList()
    {
        // Set up the information for the items
        if (m_EventPointRulesData.Count > 0)
        {
            if (m_CharacterRulesTitle != null && !string.IsNullOrEmpty(m_Event.RulesTitleText))
            {
                m_CharacterRulesTitle.text = LocUtil.Localize(m_Event.RulesTitleText);
            }
            CreateBonusCharacterItems();
            string headerLocId = string.Empty;
            if (!string.IsNullOrEmpty(m_Event.RulesTooltipHeaderText))
            {
                headerLocId = LocUtil.Localize(m_Event.RulesTooltipHeaderText);
            }
            else
            {
                headerLocId = LocUtil.Localize("Data_GSTooltip_headerText_CharacterBonuses");
            }

            var infoString = GetCharacterBonusText();

            for (int i = 0; i < m_BonusCharacterList.Count; i++)
            {
                // Buttons past the rule count stay in the list but are deactivated, so extra
                // pre-spawned buttons never show stale data.
                if ((m_EventPointRulesData != null) && (i < m_EventPointRulesData.Count))
                {
                    m_BonusCharacterList[i].gameObject.SetActive(true);
                    if (m_EventPointRulesData[i].Rule != GSEventPointRules.RuleType.BrawlTier)
                    {
                        m_BonusCharacterList[i].Setup(m_EventPointRulesData[i], headerLocId, infoString);
                    }
                    else
                    {
                        // There is at least one brawl rule, but the data is already taken care of and ready for display. Setup this button
                        // to hold all brawltier rules in one
                        m_BonusCharacterList[i].SetupAsBrawlTier(m_BrawlTierRulesData);
                    }
                }
                else
                {
                    m_BonusCharacterList[i].gameObject.SetActive(false);
                }
            }
        }

        // Toggle the scroll rect
        if (m_CharacterRulesScrollRect != null)
        {
            // Scrolling turns on only past 5 buttons, counting pre-spawned ones, even if some of
            // them are hidden.
            m_CharacterRulesScrollRect.enabled = (m_BonusCharacterList.Count > 5);

	        // When there are no rules the whole list is hidden, and the buttons are never set up.
	        m_CharacterRulesScrollRect.gameObject.SetActive(m_EventPointRulesData.Count > 0);
        }
    }

    /// <summary>
    ///  Creates all the bonus character items, also makes sure to store them in the list
    /// </summary>
    private void CreateBonusCharacterItems()
    {
        if (m_BonusCharacterList.Count < m_EventPointRulesData.Count)
        {
            int totalItemsToCreate = m_EventPointRulesData.Count - m_BonusCharacterList.Count;
            for (int i = 0; i < totalItemsToCreate; i++)
            {
                GameObject Asset = GameObject.Instantiate(m_EventRulesPrefab);

                //The rectTransform will be changed when it's assigned to a grid so no need to store it
                Asset.transform.SetParent(m_CharacterRulesParent, false);
                BonusCharacterButton item = Asset.GetComponent<BonusCharacterButton>();
                m_BonusCharacterList.Add(item);
            }
        }
    }
	
	
	/// <summary>
	/// Shows the story popup and waits until it has been completed
	/// </summary>
	/// <returns>The story.</returns>
	/// <param name="story">Story.</param>
	private System.Collections.IEnumerator PlayStory(DB.StoryDB.BattleStory story){
		
		bool storyComplete = false;
		PopupManager.Instance().NewStoryPopup (story, () => {
			storyComplete = true;
		}, true);
		
		// The coroutine polls once per frame until the popup's callback sets the flag. If this
		// object is disabled the coroutine stops, and PlayingStory stays true.
		while(!storyComplete) {
			yield return null;
		}

        PlayingStory = false;
    }

    /// <summary>
    /// Base update, overwrite to place the base functionality in your own classes
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (m_EventLinks != null)
        {
            for (int i = 0; i < m_EventLinks.Length; i++)
            {
                m_EventLinks[i].UpdateLinkObject();
            }
        }

        // m_LastState is updated at the end of ChangePopupStateForPhase, so this runs once for
        // each state transition.
        if (m_Event != null && m_Event.schedule != null && m_Event.schedule.state != m_LastState)
        {
            ChangePopupStateForPhase(m_Event.schedule.state);
        }

        UpdateTimer();
        OnUpdate();
    }

    /// <summary>
    /// OnUpdate called after every other update, this is to be overriden in the sub class to have extra
    /// update functionality
    /// </summary>
    protected virtual void OnUpdate()
    {
    }

    /// <summary>
    /// Update the Timer object
    /// </summary>
    private void UpdateTimer()
    {
        if (m_Event.schedule.state == ScheduleState.PostPhase)
        {
            m_TimerText.text = LocUtil.Localize("Data_GSSchedule_hudAfter_Complete");
        }
        else
        {
            double remainingTime;
            if (m_Event.schedule.state == ScheduleState.MainPhase)
            {
                remainingTime = m_Event.schedule.timeRemaining.TotalSeconds;
            }
            else
            {
                remainingTime = m_Event.schedule.timeTillStart.TotalSeconds;
            }

            // The text is rebuilt only when the whole number of seconds changes, not every frame.
            // A value of 59.9 floors to 59.
            int remainingT = Mathf.FloorToInt((float)remainingTime);
            if (remainingT != m_LastSecsRemaining)
            {
                m_LastSecsRemaining = remainingT;
                m_TimerText.text = TimeStringConverter.SecToString(remainingT, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }
        }
    }

    /// <summary>
    /// Enable the popups that matches the current phase and disables all others
    /// </summary>
    private void ChangePopupStateForPhase(ScheduleState state)
    {
        // Clear and deactivate all optional states
        int maximum = Mathf.Max(m_ActiveInPre.Length, m_ActiveInMain.Length, m_ActiveInPost.Length);
        for (int i = 0; i < maximum; i++)
        {
            if (m_ActiveInPost.Length > i)
            {
                m_ActiveInPost[i].SetActive(false);
            }

            if (m_ActiveInMain.Length > i)
            {
                m_ActiveInMain[i].SetActive(false);
            }

            if (m_ActiveInPre.Length > i)
            {
                m_ActiveInPre[i].SetActive(false);
            }
        }

        // Pre objects are set directly, without the activeSelf check, because they are handled
        // before Main and Post.
        for (int i = 0; i < m_ActiveInPre.Length; i++)
        {
            m_ActiveInPre[i].SetActive(state == ScheduleState.PrePhase);
        }

        for (int i = 0; i < m_ActiveInMain.Length; i++)
        {
            if (!m_ActiveInMain[i].activeSelf)
            {
                m_ActiveInMain[i].SetActive(state == ScheduleState.MainPhase);
            }
        }

        for (int i = 0; i < m_ActiveInPost.Length; i++)
        {
            if (!m_ActiveInPost[i].activeSelf)
            {
                m_ActiveInPost[i].SetActive(state == ScheduleState.PostPhase);
            }
        }

        if (m_ActionButton != null)
        {
            DesaturateActionButtonForState(state);
        }

        // Change the leaderboard button
        if (m_LeaderboardButton != null)
        {
            m_LeaderboardButton.gameObject.SetActive(m_LinkedEvents.ContainsKey(GSSchedule.EventType.LeaderboardEvent));

            // Gray out this oft-mistaken-as-a-button
            UIDesaturater.SetDesaturated(m_LeaderboardButton.image.gameObject, state == ScheduleState.PrePhase || state == ScheduleState.Future);
        }

        if (m_Desc != null)
        {
            if (!Core.Str.IsEmpty(m_Event.Desc))
            {
                if (m_Event.schedule.UserMeetsLevelRequirements())
                {
                    m_Desc.text = LocUtil.Localize(m_Event.Desc + m_Event.schedule.DescSuffix);
                }
                else
                {
                    m_Desc.text = LocUtil.Localize(m_Event.Desc + GSSchedule.LowLevelSuffix);
                }
            }
        }

        switch (state)
        {
            case ScheduleState.PrePhase:
                SetupPrePhase();
                break;
            case ScheduleState.MainPhase:
                SetupMainPhase();
                break;
            case ScheduleState.PostPhase:
                SetupPostPhase();
                break;
            // Future, PostFuture and any unknown state get the main-phase buttons. The level check
            // and greyscaling still apply.
            case ScheduleState.Future:
            case ScheduleState.PostFuture:
            default:
                SetupMainPhase();
                break;
        }

        OnPhaseChanged(state);
        m_LastState = state;
    }

	/// <summary>
	/// Extendable function for deriving classes to do something with a phase change
	/// </summary>
	/// <param name="state">The new phase state</param>
	protected virtual void OnPhaseChanged(ScheduleState state)
	{
	}

    /// <summary>
    /// Greys out the given graphic if the state isn't in main
    /// </summary>
    protected void DesaturateGraphicForState(Graphic graphic, ScheduleState state)
    {
        if (graphic != null)
        {
			UIDesaturater desat = graphic.GetComponent<UIDesaturater>();
            if (desat != null)
            {
				desat.SetGreyscaled(state != ScheduleState.MainPhase);
            } else {
				graphic.color = state == ScheduleState.MainPhase ? Color.white : ColorConstants.buttonGrey;
			}
        }
    }

    /// <summary>
    /// Greys out the action button if the state isn't in main
    /// </summary>
    protected void DesaturateActionButtonForState(ScheduleState state)
    {
        if (m_Event.schedule.UserMeetsLevelRequirements())
        {
            DesaturateGraphicForState(m_ActionButton.image, state);
        }
        else
        {
            // Future is passed only because it is not MainPhase, which forces the grey look for
            // players below the level requirement.
            DesaturateGraphicForState(m_ActionButton.image, ScheduleState.Future);
        }
    }

    /// <summary>
    /// Gets character bonus text for the info popup
    /// </summary>
    private string GetCharacterBonusText()
    {
        StringBuilder fullMessage = new StringBuilder();

        // Add new line if there is a description
        for (int i = 0; i < m_EventPointRulesData.Count; i++)
        {
            string character = m_EventPointRulesData[i].GetBonusText();
            if (!string.IsNullOrEmpty(character))
            {
                // The separator depends on the index, not on what was appended. If the first rule
                // has empty text, the message starts with a newline.
                if (i > 0)
                {
                    fullMessage.Append('\n');
                }

                fullMessage.Append(character);
            }
        }
        
        string infoLocId = string.Empty;
        if (!string.IsNullOrEmpty(m_Event.RulesTooltipInfoText))
        {
            infoLocId = m_Event.RulesTooltipInfoText;
        }
        else
        {
            infoLocId = "Data_GSTooltip_infoText_CharacterBonuses";
        }

        // The joined rule texts are passed as a format argument to the localized info string.
        return LocUtil.Localize(infoLocId, fullMessage.ToString());
    }

    /// <summary>
    /// Returns the player prefs string needed to store the value for if the info button was tapped
    /// this event
    /// </summary>
    private string GetInfoButtonPrefsKey()
    {
        // One key per scheduleItemID, so a tap on one event's info button does not silence another
        // event's button.
        return Core.Str.Build(INFO_BUTTON_PREFS_KEY, m_Event == null ? Core.Str.EMPTY : m_Event.schedule.scheduleItemID);
    }

    /// <summary>
    /// Sets the info button tap key and turns off the flashy tween
    /// </summary>
    private void OnInfoButtonClicked()
    {
        BlitzPlayerPrefs.SetInt(GetInfoButtonPrefsKey(), 1);
        if (m_InfoButtonTween != null)
        {
            m_InfoButtonTween.Stop();
        }
    }

    /// <summary>
    /// Called when the EcntIs in Pre-Phase. Sets up the buttons for a "coming soon" message in instead of the usual actions.
    /// </summary>
    protected virtual void SetupPrePhase()
    {
        // Make the action button tell the player that he needs to wait for the event.
        if (m_ActionButton != null)
        {
            m_ActionButton.onClick.RemoveAllListeners();
            // RemoveAllListeners comes first in every phase because this method reruns on each
            // phase change, and listeners would otherwise pile up.
            m_ActionButton.onClick.AddListener(() => Tooltip.Get().OpenTooltip("EventNotStarted"));
        }

        // Make the leaderboard button tell the player that he needs to wait for the event
        if (m_LeaderboardButton != null)
        {
            m_LeaderboardButton.onClick.RemoveAllListeners();
            m_LeaderboardButton.onClick.AddListener(() => Tooltip.Get().OpenTooltip("EventNotStartedLB"));
        }

        if(m_CharacterRulesContainer != null)
        {
            m_CharacterRulesContainer.SetActive(m_EventPointRulesData != null && m_EventPointRulesData.Count > 0);
        }

        // Timer tooltip
        if (m_TimerTooltip != null)
        {
            m_TimerTooltip.SetTooltip("UntilEventStarts");
        }
    }

    /// <summary>
    /// Called when the Event is in Main-Phase. Sets up the buttons for the Action of the event.
    /// </summary>
    protected virtual void SetupMainPhase()
    {
        // Activate "Bonus Score" header
        if (m_CharacterRulesContainer != null)
        {
            m_CharacterRulesContainer.SetActive(m_EventPointRulesData != null && m_EventPointRulesData.Count > 0);
        }

        // Set player-level specific owner action
        if (m_ActionButton != null)
        {
            if (BlitzHelper.currentUser.GetLevel() < m_Event.schedule.minPlayerLevel)
            {
                // MainPhase is passed here, but DesaturateActionButtonForState still greys the
                // button because the level check fails.
                DesaturateActionButtonForState(ScheduleState.MainPhase);
                m_ActionButton.onClick.RemoveAllListeners();
                m_ActionButton.onClick.AddListener(OnActionButtonClickedLevelTooLow);
            }
            else
            {
                m_ActionButton.onClick.RemoveAllListeners();
                m_ActionButton.onClick.AddListener(OnActionButtonClicked);
            }
        }

        // Timer tooltip
        if (m_TimerTooltip != null)
        {
            m_TimerTooltip.SetTooltip("UntilEventChallengeEnds");
        }
    }

    /// <summary>
    /// Called when the Event is in Post-Phase. Sets up the Buttons with a "game over" kind of feel.
    /// Like "Event Over", "No more damage".
    /// </summary>
    protected virtual void SetupPostPhase()
    { 
        // Make the action button tell the player that he missed the event
        if (m_ActionButton != null)
        {
            m_ActionButton.onClick.RemoveAllListeners();
            m_ActionButton.onClick.AddListener(() => Tooltip.Get().OpenTooltip("EventOver"));
        }

        if (m_CharacterRulesContainer != null)
        {
            m_CharacterRulesContainer.SetActive(false);
        }

        // Timer tooltip
        if (m_TimerTooltip != null)
        {
            m_TimerTooltip.SetTooltip("EventOver");
        }

        if (m_ActionButton != null)
        {
            DesaturateActionButtonForState(ScheduleState.PostPhase);
        }
    }

    /// <summary>
    /// Top bar to the proper event mode
    /// </summary>
    public virtual void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, true, false, true, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }

    /// <summary>
    /// Generic function to dig up an event by eventType. This function will take the value at the first index or return null
    /// </summary>
    protected U GetLinkedEvent<U>(GSSchedule.EventType eventType) where U : ISchedulable
    {
        System.Collections.Generic.List<ISchedulable> eventList = null;
        if (m_LinkedEvents.TryGetValue(eventType, out eventList))
        {
            // Only the first linked event of the type is returned. The cast throws if that entry
            // is not a U.
            return eventList.Count > 0 ? (U)eventList[0] : default(U);
        }

        return default(U);
    }

    /// <summary>
    /// Called when action button is clicked and the user meets level requirement
    /// </summary>
    protected virtual void OnActionButtonClicked()
    {
    }

    /// <summary>
    /// Called when action button is clicked and the user does not meet the level requirement
    /// </summary>
    private void OnActionButtonClickedLevelTooLow()
    {
        int requiredLevel = m_Event.schedule.minPlayerLevel;
        var tooltipParams = new GSTooltip()
        {
            localizedHeaderText = LocUtil.Localize("TXT_UI_EventLevelTooLowTitle"),
            localizedInfoText = LocUtil.Localize("TXT_UI_EventLevelTooLowDesc", requiredLevel)
        };

        Tooltip.Get().OpenTooltip(tooltipParams);
    }

    /// <summary>
    /// Calls the server to find out if the player ranked and has available
    /// rewards to collect
    /// </summary>
    public void CheckForLeaderboardRewards()
    {
        // Call the server to check if the user ranked and collected its gifts
        if (m_Event.schedule.state == ScheduleState.PostPhase)
        {
            ServerManager.Instance.SendMSG_GetLeaderboardRanking(m_Event.schedule.scheduleItemID, OnReceivedLeaderboardRewards);
        }
    }

    /// <summary>
    /// Parses the response from the server and opens the reward menu if the player has
    /// rewards to collect
    /// </summary>
    private void OnReceivedLeaderboardRewards(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success)
        {
            m_PersonalRanking = response.userRanking;
            m_GuildRanking = response.guildRanking;

            // The reward menu opens when either the personal or the guild ranking is ranked and
            // not yet collected.
            if ((IsRankedAndNotCollected(m_PersonalRanking)) || IsRankedAndNotCollected(m_GuildRanking))
            {
                // Only open if it's not already collecting rewards, since they would both
                // highlight to open to the rewards
                if (!m_CollectingRewards)
                {
                    OpenLeaderboardRewardMenu();
                }
            }
        }
    }

    private bool IsRankedAndNotCollected(LeaderboardRanking ranking)
    {
        return ranking != null && ranking.IsRanked && !ranking.Collected;
    }

    /// <summary>
    /// Opens the menu to put the player in charge of collecting their rewards. Highlights to rewards that are
    /// collectible,i.e not collected and the player is ranked in
    /// </summary>
    public void OpenLeaderboardRewardMenu()
    {
        LeaderboardEvent leaderboard = this.GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
        if (leaderboard != null)
        {
            // Open the leaderboard menu, passing along the rankings data
            VillageManager.Instance.OpenMenu<Menu_LeaderboardEventRewards>(VillageManager.MenuType.Menu_EventLeaderboardRewards, menu =>
            {
                menu.Setup(m_Event, leaderboard, m_PersonalRanking, m_GuildRanking);
            });
        }
        else
        {
            Debug.LogWarningFormat("Could not find linked LeaderboardEvent for {0}", m_Event.schedule.scheduleItemID);
        }
    }
}
