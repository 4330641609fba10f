/*
 * Tooltip placed at a target's position that toggles on each Initialize call and, when opening,
 * rebuilds reward panels from a cloned template: a coin panel, then one panel per distinct item in
 * the flattened reward. A null reward opens the tooltip with no panels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZoopAnimation))]
public class toolTip_DDFloorRewards : MonoBehaviour
{
	public listItem_DailyQuestReward		m_SourceRewardPanel;

	ZoopAnimation						m_Animation;
	bool								m_Init;
	List< listItem_DailyQuestReward >	m_RewardPanels = new List<listItem_DailyQuestReward>( 3 );

	void Awake()
	{
		if ( !m_Init )
		{
			this.gameObject.SetActive( false );
		}
	}

	void Init()
	{
		if ( m_Init )
		{
			return;
		}
		m_Init = true;

		m_Animation = GetComponent< ZoopAnimation >();

		// The template stays hidden; only its clones are shown.
		m_SourceRewardPanel.gameObject.SetActive( false );
	}

	public void	Initialize( RectTransform target, GSDraftDungeonReward floorReward  )
	{
		Init();

		if ( this.gameObject.activeSelf )
		{
			Close();
		}
		else
		{
			this.transform.position = target.position;

			m_Animation.ZoopEvent( true );

			foreach ( listItem_DailyQuestReward rewardPanel in m_RewardPanels )
			{
				Destroy( rewardPanel.gameObject );
			}
			m_RewardPanels.Clear();

			if ( floorReward != null )
			{
				menu_DraftDungeon.AddCurrencyPanel( m_SourceRewardPanel, m_RewardPanels, floorReward.coins, 2 );

				List<GSItem>            items  = DB.CraftingDB.FlattenItem( floorReward.itemID, null );
				Dictionary<int, int>    counts = DB.ItemDB.ItemCounts( items );
				HashSet<int>            shown  = new HashSet<int>();
				// shown keeps first-seen order and one panel per item ID; counts must contain
				// every ID in items, or the dictionary lookup throws.
				foreach ( GSItem item in items )
				{
					if ( shown.Add( item.ID ) )
					{
						menu_DraftDungeon.AddItemPanel( m_SourceRewardPanel, m_RewardPanels, item, counts[ item.ID ] );
					}
				}
			}
		}
	}

	void Close()
	{
		if ( !m_Animation.IsZooping() )
		{
			m_Animation.ZoopEvent( false );
		}
	}

	void Update()
	{
		if ( Input.GetMouseButtonDown( 0 ) )
		{
			Close();
		}
	}
}
