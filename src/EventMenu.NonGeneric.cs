/*
 * Base menu for a scheduled event. Setup fills the header, description, background and info
 * tooltip from an ISchedulable, each only when both the widget and the value are present, marks
 * the event seen, activates the menu and hands over to the FinishSetup coroutine. FinishSetup
 * writes the timer, shows the background and, during the main phase, plays the linked story unless
 * the user holds its hide key. UpdateTimer rewrites the label only when the whole-second count
 * changes.
 */
using System;
using System.Collections;
using Core;
using DB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EventMenu : GameMenu
{
	public Text m_Header;
	public Text m_Desc;
	public Text m_TotalTimer;

	public SpriteSwapper m_Background;

	public TooltipButton m_InfoButton;

	/// <summary>
	/// Starts at int.MaxValue so that the first UpdateTimer call always writes the label.
	/// </summary>
	int m_LastSecsRemaining = int.MaxValue;

	public virtual void Setup(ISchedulable eventItem)
	{
		if (eventItem == null)
		{
			Debug.LogError("the Schedulable is null");
			return;
		}

		eventItem.MarkSeen();
		if(m_Background != null && !String.IsNullOrEmpty(eventItem.MainBackgroundImage))
		{
			m_Background.SetSprite(eventItem.MainBackgroundImage);
		}
		if(m_Header != null && !String.IsNullOrEmpty(eventItem.Title))
		{
			LocUtil.LocalizeAndAssignText(m_Header, I2.Loc.Localize.TermModification.ToUpper, eventItem.Title);
		}
		if(m_Desc != null && !String.IsNullOrEmpty(eventItem.Desc))
		{
			LocUtil.LocalizeAndAssignText(m_Desc, eventItem.Desc);
		}
		if(m_InfoButton != null && !String.IsNullOrEmpty(eventItem.InfoTooltipID))
		{
			m_InfoButton.SetTooltip(eventItem.InfoTooltipID);
		}

		// Activated before StartCoroutine, since Unity cannot start a coroutine on an inactive
		// GameObject.
		gameObject.SetActive(true);

		StartCoroutine(FinishSetup(eventItem));
	}

	public virtual IEnumerator FinishSetup(ISchedulable eventItem)
	{
		UpdateTimer(eventItem.schedule);

		if (m_Background != null)
		{
			m_Background.gameObject.SetActive(true);
		}

		// A storyId of -1 means the event has no story.
		if (eventItem.schedule.storyId != -1 && eventItem.schedule.state == ScheduleState.MainPhase)
		{
			// Check if there is a story to play and play it!
			StoryDB.BattleStory story = StoryDB.ByID(eventItem.schedule.storyId);

			if (story != null && !BlitzHelper.currentUser.HasKey(story.hideKey))
			{
				VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
				yield return StartCoroutine(PlayStory(story));
			}
		}
	}

	public virtual IEnumerator PlayStory(StoryDB.BattleStory story)
	{
		bool storyComplete = false;
		// The flag flips only in the popup's completion callback; until then the loop yields one
		// frame at a time, and if the callback never runs, FinishSetup never ends.
		PopupManager.Instance().NewStoryPopup(story, () => { storyComplete = true; });
		while (!storyComplete)
		{
			yield return null;
		}
	}

	public virtual void UpdateTimer(GSSchedule schedule)
	{
		// Floors to whole seconds, e.g. 90.7 s becomes 90, so the text changes at most once a
		// second.
		int newSecsRemaining = Mathf.FloorToInt((float)schedule.timeRemaining.TotalSeconds);
		if (newSecsRemaining != m_LastSecsRemaining)
		{
			m_LastSecsRemaining = newSecsRemaining;

			String timerText = TimeStringConverter.SecToString(newSecsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

			m_TotalTimer.text = timerText;
		}
	}
}
