/*
 * Fills an arena challenge event screen and routes its buttons. Setup casts the event, marks it
 * seen, then shows the event item, the owned count, the remaining daily kills and the store
 * buttons listed for the event. Update refreshes the countdown from the event schedule, the
 * buttons open a store item or PvP selection, and OnDisable restores the village top and bottom
 * bars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using DB;

public class menu_EventArenaChallenge : EventMenu
{
	[SerializeField] private SpriteSwapper 				m_ItemIcon;
	[SerializeField] private SpriteSwapper[] 			m_ButtonImages;
	[SerializeField] private Text 						m_ItemTotal;
	[SerializeField] private TooltipButton				m_TT;
	[SerializeField] private Text 						m_ArenaKills;
	
	private ArenaChallengeEvent 						m_Event;
	/// <summary>
	/// Entry i feeds m_ButtonImages[i] and ClickStoreButton(i).
	/// </summary>
	private List<GSArenaChallengeButtons> 				m_ButtonItems = new List<GSArenaChallengeButtons>();

	public override void Setup(ISchedulable arenaEvent)
	{
		base.Setup(arenaEvent);
		
		// base.Setup runs before this check, so it also receives a null event.
		if (arenaEvent == null)
		{
			Debug.LogError("the Arena Challenge event is null");
			return;
		}

		m_Event = (ArenaChallengeEvent)arenaEvent;
        gameObject.SetActive(true);
        m_Event.MarkSeen();

		m_ItemIcon.SetSprite(ItemDB.GetItem(m_Event.event_item).img, false);
		m_ButtonItems = GSArenaChallengeButtons.ByEventId(m_Event.id);
		// Kills left today, never below zero: kill_max 10 and 12 kills shows 0.
		m_ArenaKills.text = LocUtil.Localize("TXT_Arena_Event_Kills", Mathf.Max(m_Event.kill_max - BlitzHelper.currentUser.pvpDailyKills,0));
		// An event item the user does not own shows as 0.
		m_ItemTotal.text = (BlitzHelper.currentUser.items.ContainsKey(m_Event.event_item) ? BlitzHelper.currentUser.items[m_Event.event_item] : 0).ToString();
		
		for (int i = 0; i < m_ButtonImages.Length; i++)
		{
			// Images beyond the button data are hidden.
			bool hasButtonItem = i < m_ButtonItems.Count;
			m_ButtonImages[i].gameObject.SetActive(hasButtonItem);
			if (hasButtonItem)
			{
				m_ButtonImages[i].SetSprite(m_ButtonItems[i].buttonSprite, false);
			}
		}

		VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, true, false);
		if(m_TT != null)
		{
			m_TT.GenerateFromItem(ItemDB.GetItem(m_Event.event_item));
		}

		StartCoroutine(FinishSetup(arenaEvent));
	}

	protected override void Update()
	{
		base.Update();
		// m_Event is set only by a Setup call with a non-null event.
		UpdateTimer(m_Event.schedule);
	}

	public void ClickStoreButton(int index)
	{
		// An index with no button data logs and opens nothing.
		if(m_ButtonItems.Count <= index)
		{
			Debug.LogError("Button active that is not initialized. no data to support that index");
			return;
		}

		GSStoreItems storeItem = StoreDB.GetStoreItem(m_ButtonItems[index].storeItemID);
		if (storeItem == null)
		{
			Debug.LogError("menu_EventArenaChallenge.ClickStoreButton: id \"" + m_ButtonItems[index].storeItemID + "\" is an invalid store item id.");
			return;
		}

		StoreDB.OpenStoreMenu(storeItem);
	}
	
	protected override void OnDisable()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(true);
			VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false);
		}
		base.OnDisable();
	}
	
	public void ClickCallToAction()
	{
		VillageManager.Instance.OpenPvpToSelect();
	}
}
