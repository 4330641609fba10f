/*
 * Tooltip that toggles on each Initialize call: if already active it starts closing, otherwise it
 * titles itself with the floor name and builds one enemy row per battle by cloning a hidden
 * template row. Rows from the previous opening are destroyed first. Any left mouse press while the
 * tooltip is active starts its close animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZoopAnimation))]
public class toolTip_DDFloorEnemies : MonoBehaviour
{
	public	Text					    m_TitleText;

	public	listItem_DDFloorBattleEnemies m_BattleSource;

	ZoopAnimation					    m_Animation;
	bool									m_Init;
	List<listItem_DDFloorBattleEnemies> m_Battles = new List<listItem_DDFloorBattleEnemies>( DraftDungeonManager.MAX_BATTLES_PER_FLOOR );

	/// <summary>
	/// Hides the tooltip on first activation unless Init has already run through Initialize.
	/// </summary>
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
	}

	public void	Initialize( int floorIndex, GSDraftDungeonFloor floor  )
	{
		Init();

		if ( this.gameObject.activeSelf )
		{
			Close();
		}
		else
		{
			m_Animation.ZoopEvent( true );
			LocUtil.LocalizeAndAssignText( m_TitleText, floor.floorName );

			m_BattleSource.gameObject.SetActive( false );
			foreach ( listItem_DDFloorBattleEnemies battle in m_Battles )
			{
				Destroy( battle.gameObject );
			}
			m_Battles.Clear();

			List< List< Character > > allEnemies = new List<List<Character>>( DraftDungeonManager.MAX_BATTLES_PER_FLOOR );
			Singleton<DraftDungeonManager>.Instance.FindEnemiesForFloor( floorIndex, allEnemies );

			int battleNum = 1;
			foreach ( List< Character > enemies in allEnemies )
			{
				listItem_DDFloorBattleEnemies newBattle = Instantiate( m_BattleSource );

				newBattle.gameObject.SetActive( true );
				newBattle.transform.SetParent( m_BattleSource.transform.parent, false );

				// Numbers battles across floors starting at 1; e.g. with a cap of 3 battles per
				// floor, floor index 2's second battle gets 2*3+2 = 8.
				int battleIndex = ( floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR ) + battleNum;
				newBattle.Initialize( battleIndex, enemies );
				m_Battles.Add( newBattle );

				battleNum++;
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
