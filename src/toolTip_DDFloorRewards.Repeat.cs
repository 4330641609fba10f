/*
 * Toggles a reward tooltip placed at a target's position. A call while it is visible closes it;
 * otherwise it opens and lists the floor's coin reward plus one panel for each distinct item in
 * the flattened reward.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class toolTip_DDFloorRewards : MonoBehaviour
{
	#region MonoBehavorious methods
	private void Awake()
	{
		if (!m_Init)
			this.gameObject.SetActive(false);
	}

	private void Init()
	{
		if (m_Init)
			return;
		m_Init = true;

		m_Animation = GetComponent<ZoopAnimation>();
		// The source panel is only a template for the clones and stays hidden.
		m_SourceRewardPanel.gameObject.SetActive(false);
	}
	#endregion

	public void Initialize(RectTransform target, GSDraftDungeonReward floorReward)
	{
		Init();

		if (gameObject.activeSelf)
		{
			Close();
		}
		else
		{
			this.transform.position = target.position;

			// Start the open animation.
			m_Animation.ZoopEvent(true);

			foreach (listItem_DailyQuestReward rp in m_RewardPanels)
			{
				GameObject.Destroy(rp.gameObject);
			}
			m_RewardPanels.Clear();

			// A null reward opens the tooltip with no panels, since the old ones were already
			// removed.
			if (floorReward != null)
			{
				// Add any needed currency panels.
				menu_DraftDungeon.AddCurrencyPanel(m_SourceRewardPanel, m_RewardPanels, floorReward.coins, (int)SoulGemType.SOULGEM_TOURNEY);

				// Get the item counts
				List<GSItem> items = DB.CraftingDB.FlattenItem(floorReward.itemID);
				// One panel is added per item ID, showing that item's total count.
				Dictionary<int, int> itemCounts = DB.ItemDB.ItemCounts(items);
				HashSet<int> shownItemIDs = new HashSet<int>();

				foreach (GSItem item in items)
				{
					// HashSet.Add returns false for an ID already seen, so a flattened list of A,
					// A, B gives two panels: A with count 2 and B with count 1.
					if (shownItemIDs.Add(item.ID))
					{
						menu_DraftDungeon.AddItemPanel(m_SourceRewardPanel, m_RewardPanels, item, itemCounts[item.ID]);
					}
				}
			}
		}
	}

	private void Close()
	{
		// Skipped while an animation runs, so a click during opening does not reverse it.
		if (!m_Animation.IsZooping())
		{
			m_Animation.ZoopEvent(false);
		}
	}

	// Closes on mouse click.
	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Close();
		}
	}
}
