/*
 * Shows a pop-up listing reward items beside the mouse or at a given screen position. Each
 * OpenTooltip overload destroys the previously spawned entries, refills rewardItems with
 * RewardTTItem entries, then calls DisplayTooltip. DisplayTooltip spawns one list item per entry
 * under rewardSpawnPoint, measures the panel, clamps the tooltip's anchored position to the screen
 * and calls ZoopEvent(true). Awake stores the instance that Get returns, and OnDestroy clears it.
 * Update closes the panel on a left click or on Escape release, and also clears currentSideQuest
 * so a later call adds no experience entry.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Core;

public partial class RewardTooltip : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Get returns null while no tooltip object is alive.
	/// </summary>
	private static RewardTooltip s_Singleton;

	#region Local Vars

	public partial class RewardTTItem
	{
		public RewardTTItem(GSItem item, int quantity)
		{
			this.item = item;
			this.quantity = quantity;
		}

		/// <summary>
		/// Every overload in this file uses this constructor, because DisplayTooltip passes only
		/// minquantity and maxquantity to each list item.
		/// </summary>
		public RewardTTItem(GSItem item, int minquantity, int maxquantity)
		{
			this.item = item;
			this.minquantity = minquantity;
			this.maxquantity = maxquantity;
		}
	}
	#endregion

	public static RewardTooltip Get()
	{
		return s_Singleton;
	}

	public void OpenTooltip(List<GSItem> items,
                            InMenu menu = InMenu.Titan, 
							Vector2? overridePosition = null)
	{
		m_OverridePosition = null;

		// Earlier entries and their spawned objects are removed first, so reopening replaces the
		// list rather than appending to it; null checks skip objects already destroyed elsewhere.
		rewardItems.Clear();
		foreach (GameObject go in currentRewards)
		{
			if (go != null)
				Destroy(go);
		}
		currentRewards.Clear();

		for (int i=0; i < items.Count; i++) 
		{
			// A fixed quantity of 1 is given as both the min and max quantity.
			RewardTTItem qcItem = new RewardTTItem(items[i], 1, 1);
			rewardItems.Add(qcItem);
		}

		DisplayTooltip();
	}

    public void OpenTooltip(List<DB.CraftingDB.QuantityChanceItem> qcItems,
							Vector2? overridePosition = null,
							string header = "TXT_SCRIPTS_Generic_Reward")
    {
		m_OverridePosition = overridePosition;

		string localizedHeaderText = LocUtil.Localize(header);
		OpenTooltip(qcItems, localizedHeaderText, overridePosition);
    }

	public void OpenTooltip(List<DB.CraftingDB.QuantityChanceItem> qcItems,
	                        string localizedHeaderText,
	                        Vector2? overridePosition = null)
	{
		m_OverridePosition = overridePosition;

		headerText.text = localizedHeaderText;
		
		rewardItems.Clear();
		foreach (GameObject go in currentRewards)
		{
			if (go != null)
				Destroy(go);
		}
		currentRewards.Clear ();

		// bad code to display exp on side quest complete, even though it is unrelated

		if(currentSideQuest != null)
		{
			for (int i = 0; i < qcItems.Count; i++)
			{
				float expectedReward = (qcItems[i].minQuantity + qcItems[i].maxQuantity) / 2f; // this won't be exact due to chance
				int roundedReward = Mathf.RoundToInt(expectedReward);

				RewardTTItem qcItem = new RewardTTItem(qcItems[i].item, qcItems[i].minQuantity, qcItems[i].maxQuantity);
				rewardItems.Add (qcItem);
			}

			{
				// Adds an extra Exp-category entry whose min and max are both the side quest's
				// giveExp, cast to int.
				GSItem expItem = new GSItem();
				expItem.category = GSItem.Category.Exp;
				RewardTTItem qcItem = new RewardTTItem(expItem, (int)currentSideQuest.giveExp, (int)currentSideQuest.giveExp);
				rewardItems.Add(qcItem);
			}
		}
		else
		{

			for (int i = 0; i < qcItems.Count; i++) 
			{
				RewardTTItem qcItem = new RewardTTItem(qcItems[i].item, qcItems[i].minQuantity, qcItems[i].maxQuantity);
				rewardItems.Add (qcItem);
			}
		}

		DisplayTooltip();
	}

	void DisplayTooltip()
	{
		listItem_PvpMainHorizontalReward reward = null;
		foreach (RewardTTItem t in rewardItems)
		{
			// Each entry gets its own prefab instance, which is tracked in currentRewards so the
			// next OpenTooltip can destroy it.
			GameObject newReward = Instantiate(pvpRewardListItemPrefab);
			reward = newReward.GetComponent<listItem_PvpMainHorizontalReward>();
            reward.m_Background.SetActive(true);
			reward.SetupWithQCItem(t.item, t.minquantity, t.maxquantity);
			
			currentRewards.Add(reward.gameObject);
			// Passing false keeps the prefab's local values instead of preserving its world
			// position under the new parent.
			reward.transform.SetParent(rewardSpawnPoint, false);
			reward.transform.localScale = Vector3.one;
			reward.transform.rotation = Quaternion.identity;

			// A fixed 80 by 100 preferred size per entry for the parent layout.
			LayoutElement layout = reward.gameObject.AddComponent<LayoutElement>();
			layout.preferredWidth = 80;
			layout.preferredHeight = 100;
		}

		if(m_RectTransform == null)
			m_RectTransform = GetComponent<RectTransform>();

		float canvasScale = Util.GetCanvasScale(m_RectTransform);

		// The panel is shown only long enough for a forced canvas update, so that rect.width and
		// rect.height below include the entries just added; it is hidden again before
		// ZoopEvent(true) is called.
		m_MainPanel.gameObject.SetActive(true);
		Canvas.ForceUpdateCanvases();
		m_MainPanel.gameObject.SetActive(false);

		RectTransform mainPanelRectTransform = m_MainPanel.GetComponent<RectTransform>();

		// With no override position, the mouse position is used.
		Vector2 position = m_OverridePosition == null? (Vector2) Input.mousePosition : m_OverridePosition.Value;

		// Screen coordinates are divided by the canvas scale, then clamped so the panel's width
		// fits to the left and its height fits above. Example: scale 2, screen 1920x1080, panel
		// 300x200, mouse (100, 1000) gives x = 45, raised to 302, and y = 505, lowered to 540 -
		// 200 - 2 = 338.
		Vector2 viewportPosition = new Vector2(Mathf.Clamp(position.x / canvasScale - 5.0f, mainPanelRectTransform.rect.width + 2.0f, Screen.width / canvasScale - 2.0f),
		                                       Mathf.Clamp(position.y / canvasScale + 5.0f, 2.0f, Screen.height / canvasScale - mainPanelRectTransform.rect.height - 2.0f));
		
		m_RectTransform.anchoredPosition = viewportPosition;

		m_MainPanel.ZoopEvent(true);
	}
	
	void Awake()
	{
		s_Singleton = this;
		m_MainPanel.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		s_Singleton = null;
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
		{
			currentSideQuest = null;
			m_MainPanel.ZoopEvent(false);
		}
	}
}
