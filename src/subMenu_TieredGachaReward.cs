/*
 * Builds one list entry per gacha box under a container, only on the first Init; later calls just
 * store the new box list and replay the zoop effect. Scrolling is enabled only when more than
 * three entries exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public partial class subMenu_TieredGachaReward : GameMenu, IGameMenu
{

	public subMenu_TieredGachaReward()
	{
		m_Entries = new List<listItem_TieredGachaRewardBundle>();
	}
	
	public void Init(List<GSGachaBox> boxes)
	{
		
		m_BoxDatas = boxes;
		// Entries are built once, so a later Init with different boxes keeps the old entries.
		if (m_Entries.Count <= 0)
		{
			// Walking backwards makes the last box the first child of the container.
			for (int i = boxes.Count - 1; i >= 0; i--)
			{
				GameObject entry = Instantiate(m_EntryPrefab);
				entry.transform.SetParent(m_Container.transform);
				
				entry.transform.localScale = Vector3.one;
				entry.transform.localPosition = Vector3.zero;

				listItem_TieredGachaRewardBundle gachaEntry = entry.GetComponent<listItem_TieredGachaRewardBundle>();
				gachaEntry.Init(boxes[i]);
				m_Entries.Add(gachaEntry);
			}
			this.m_ScrollRect.enabled = m_Entries.Count > 3;
		}
		m_Zoop.ZoopEvent(true);
	}

	public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
		}
	}
}
