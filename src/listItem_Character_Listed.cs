/*
 * Fills a hero grid cell from either a playable hero or a hero definition, and routes taps back to
 * whichever one it was set up with. The public Setup picks one of two private or public setups,
 * and each sets one tap callback and clears the other, which is what lets Tapped choose without
 * extra state. The definition path hands off to SetState, which sets the notification flag and
 * text by hero state and may show a limited-time countdown or up to three key icons. Update then
 * refreshes the countdown each frame while the hero is in the limited-time state.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 108
public partial class listItem_Character : MonoBehaviour, ScrollBox2ListItem<HeroGridData>
{
	/// <summary>
	/// Entry point for the scrolling list: a non-null Character takes the playable path, otherwise
	/// the definition path runs greyscaled with the definition tap callback.
	/// </summary>
	public void Setup(HeroGridData heroGridData)
	{
		m_HeroGridData = heroGridData;

		if (heroGridData.Character != null)
		{
			Setup(m_HeroGridData.Character, m_HeroGridData.OnCharacterTapped);
		}
		else
		{
			Setup(m_HeroGridData.StaticCharacter, true, m_HeroGridData.OnStaticCharacterTapped);
		}
	}

	// This function is used for playable characters.
	private void Setup(Character character, Action<Character> onTap)
	{
		// Setup and disable the static visuals
		NotificationHandler.SetAssociatedID(gameObject, character.unitID);

		// Only one of the two callbacks is ever set after a setup, so Tapped fires just the one
		// that matches this item's current data.
		m_OnTapUnlocked = onTap;
		m_OnTapLocked = null;

		m_Character = character;
		// The playable hero is stored as the definition too, so GetCharacterAffinity and Update,
		// which read m_StaticCharacter every frame, have a value on this path as well.
		m_StaticCharacter = character;

		// A reused cell may still show the flag, timer or key row from a definition setup, so all
		// three are hidden and the rank bar is turned back on.
		m_NotificationFlag.gameObject.SetActive(false);
		rankProgressBar.transform.parent.gameObject.SetActive(true);
		m_LimitedTimeTimer.transform.parent.gameObject.SetActive(false);
		m_ObtainFromKey.transform.parent.gameObject.SetActive(false);

		characterPortrait.InitializeCharacter(character);
		tooltipButton.SetTooltip("HeroTokenLocked");

		heroPiecesText.text = GetHeroPiecesText(m_Character.classID, m_Character.rank);

		// Reset first so the bar reads empty when there is no rank-up cost or the user owns none
		// of the token.
		rankProgressBar.SetCurrentFill(0.0f);

		GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts(character);

		if (rankUpCost != null && BlitzHelper.currentUser.items.ContainsKey(character.tokenItemID))
		{
			// Owned tokens over the tokens needed for the next rank, with a float cast so it is
			// not integer division, for example 30 of 60 gives 0.5 and 90 of 60 is clamped to 1.0.
			float fillAmount = Mathf.Clamp((float)BlitzHelper.currentUser.items[character.tokenItemID]
				/ rankUpCost.tokenQuantity, 0.0f, 1.0f);

			rankProgressBar.SetCurrentFill(fillAmount);
		}

		desaturater.SetGreyscaled(false);
	}

	// This function is used for unplayable characters.
	public void Setup(GSCharacter gsCharacter, bool desaturated = true, Action<GSCharacter> onTap = null,
		bool newHero = false)
	{
		// Setup and disable the static visuals
		NotificationHandler.HideNotificationObjects(gameObject);

		// m_Character is cleared here so that a reused item does not keep an earlier playable hero.
		m_Character = null;
		// Playable callback is cleared so Tapped falls through to the definition callback.
		m_StaticCharacter = gsCharacter;

		m_OnTapLocked = onTap;
		m_OnTapUnlocked = null;

		characterPortrait.InitializeStaticCharacter(gsCharacter);

		tooltipButton.SetTooltip("SummonInfo");

		// Token count is looked up from the definition's class id, so a locked hero still shows
		// any pieces the user already holds.
		heroPiecesText.text = GetHeroPiecesText(m_StaticCharacter.classID, 1);

		desaturater.SetGreyscaled(desaturated);
		rankProgressBar.SetCurrentFill(0.0f);

		// SetState runs last because some states turn greyscale back off and hide the rank bar
		// that was just reset.
		SetState(gsCharacter, newHero);
	}

	public void Tapped()
	{
		if (m_OnTapUnlocked != null)
		{
			m_OnTapUnlocked(m_Character);
		}
		else if (m_OnTapLocked != null)
		{
			m_OnTapLocked(m_StaticCharacter);
		}
	}

	/// <summary>
	/// Gives the user's token count for the class as text, "0" when they hold none since
	/// TryGetValue leaves the default, and int.MaxValue as text with an error log when the class id
	/// has no definition. The rank argument is not read.
	/// </summary>
	private string GetHeroPiecesText(int classID, int rank)
	{
		GSCharacter gsChar = GSCharacter.ByClassID(classID);

		if (gsChar == null)
		{
			Debug.LogError("listItem_Character.GetHeroPiecesText: Couldn't find token item id for class id " + classID + ".");
			return int.MaxValue.ToString();
		}

		int tokenCount = 0;
		BlitzHelper.currentUser.items.TryGetValue(gsChar.tokenItemID, out tokenCount);

		return tokenCount.ToString();
	}

	public void SetState(GSCharacter c, bool newHero = false)
	{
		// The state's enum value indexes the flag sprites, and any value past the end of the array
		// falls back to the first sprite.
		int flagindex = (int)c.heroState;

		if (flagindex >= m_NotificationFlagImages.Length)
		{
			flagindex = 0;
		}

		m_NotificationFlag.sprite = m_NotificationFlagImages[flagindex];

		switch (c.heroState)
		{
		case HeroState.New:
			gameObject.SetActive(true);

			LocUtil.AssignText(m_NotificationText, ScriptLocalization.TXT_UI_Summoner_NEWHERO);
			break;
		case HeroState.ComingSoon:
			gameObject.SetActive(true);

			LocUtil.AssignText(m_NotificationText, ScriptLocalization.TXT_SCRIPTS_HeroGrid_ComingSoon);

			break;
		case HeroState.Locked:
			gameObject.SetActive(true);

			LocUtil.AssignText(m_NotificationText, ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_EventOnly);
			break;
		case HeroState.LimitedTime:
			gameObject.SetActive(true);

			LocUtil.AssignText(m_NotificationText, ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_LimitedTime);

			// The countdown, ungreyed look and hidden rank bar are only applied when the caller
			// passes newHero as true.
			if (newHero)
			{
				m_LimitedTimeTimer.transform.parent.gameObject.SetActive(true);

				GSCharacterEvent charEvent = GSCharacterEvent.ByClassId(c.classID);

				CharacterEvent evt = GSSchedule.GetSchedulableByItem<CharacterEvent>(charEvent.CharacterID);

				if (evt != null)
				{
					// Seconds left are the event end minus the current server time, cut to an int,
					// for example 90061.7 seconds becomes 90061.
					m_LimitedTimeTimer.text = TimeStringConverter.SecToString(
						(int)(evt.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds,
						TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
				}

				rankProgressBar.transform.parent.gameObject.SetActive(false);

				desaturater.SetGreyscaled(false);
			}
			break;
		case HeroState.InKeys:
		{
			gameObject.SetActive(true);

			LocUtil.AssignText(m_NotificationText, ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_InKeys);

			m_ObtainFromKey.transform.parent.gameObject.SetActive(true);
			// Clones from an earlier call are destroyed first so a reused cell does not pile up
			// key icons.
			for (int i = 0; i < m_KeyInstances.Count; ++i)
			{
				Destroy(m_KeyInstances[i]);
			}
			m_KeyInstances.Clear();

			List<GSSummonKey> keys = GSSummonKey.KeysThatSummonHero(c.id);

			int shownItemCount = 0;
			for (int i = 0; i < keys.Count; ++i)
			{
				// Keys whose hidden value is zero or below are skipped and never shown.
				if (keys[i].hidden <= 0)
				{
					continue;
				}

				// The check comes before a clone is made, so at most three icons appear: the count
				// reaches 3 after the third one and the next key ends the loop.
				if (shownItemCount > 2)
				{
					break;
				}

				GSItem keyItem = null;
				keyItem = DB.ItemDB.GetItem(keys[i].itemID);

				if (keyItem == null || keyItem.ID == 0)
				{
					// Just skip if no item
					continue;
				}

				// Each icon is a copy of the template row, parented beside it so it lays out in
				// the same container.
				GameObject keyObtainable = GameObject.Instantiate(m_ObtainFromKey);
				keyObtainable.SetActive(true);
				m_KeyInstances.Add(keyObtainable);
				keyObtainable.transform.SetParent(m_ObtainFromKey.transform.parent);

				SpriteSwapper skinImageSwapper = keyObtainable.GetComponent<SpriteSwapper>();
				if (skinImageSwapper != null && keyItem != null)
				{
					TooltipButton tooltipButton = keyObtainable.GetComponentInChildren<TooltipButton>();
					if (tooltipButton != null)
					{
						if (TooltipButton.RequiresCustomKeyTooltip(keyItem.category))
						{
							tooltipButton.SetCustomTooltipForKey(keyItem.ID, keyItem.localizedDisplayName,
								keyItem.localizedDisplayDescription, keyItem.img);
						}
						else
						{
							tooltipButton.SetCustomTooltipWithImage(keyItem.localizedDisplayName,
								keyItem.localizedDisplayDescription, keyItem.img);
						}
					}

					skinImageSwapper.SetSprite(keyItem.img);

					// The count only goes up when the clone has a SpriteSwapper, so clones without
					// one don't count toward the three.
					shownItemCount++;
				}
			}

			// The template stays hidden so only the clones are visible.
			m_ObtainFromKey.gameObject.SetActive(false);

			rankProgressBar.transform.parent.gameObject.SetActive(false);

			desaturater.SetGreyscaled(false);
			break;
		}
		case HeroState.Hidden:
			// Hidden heroes take no cell at all, since the whole object is turned off.
			gameObject.SetActive(false);
			break;
		case HeroState.None:
			gameObject.SetActive(true);
			m_NotificationFlag.gameObject.SetActive(false);
			break;
		default:
			gameObject.SetActive(true);
			LocUtil.AssignText(m_NotificationText, ScriptLocalization.TXT_SCRIPTS_Generic_New);
			break;
		}

		// Every state but None ends with the flag shown, including the default "new" text case.
		if (c.heroState != HeroState.None)
		{
			m_NotificationFlag.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Playable data wins over the definition, and an empty string comes back when the item has
	/// never been set up.
	/// </summary>
	public string GetCharacterAffinity()
	{
		if (m_Character != null)
		{
			return m_Character.affinity;
		}
		else if (m_StaticCharacter != null)
		{
			return m_StaticCharacter.affinity;
		}

		return string.Empty;
	}

	public void Update()
	{
		// Runs each frame, but the text is only reassigned when the formatted time differs from
		// the last value written, which in practice means about once per second.
		if (m_StaticCharacter.heroState == HeroState.LimitedTime)
		{
			GSCharacterEvent charEvent = GSCharacterEvent.ByClassId(m_StaticCharacter.classID);

			CharacterEvent evt = GSSchedule.GetSchedulableByItem<CharacterEvent>(charEvent.CharacterID);

			if (evt != null)
			{
				string newTime = TimeStringConverter.SecToString(
					(int)(evt.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds,
					TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);

				if (!Core.Str.Equals(newTime, m_CurrentTimerTime))
				{
					m_LimitedTimeTimer.text = newTime;
					m_CurrentTimerTime = newTime;
				}
			}
		}
	}
}
