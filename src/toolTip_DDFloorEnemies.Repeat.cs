/*
 * Toggles a tooltip that lists the enemies of one dungeon floor. A call while it is visible plays
 * the close animation; otherwise it opens and rebuilds one panel per battle from the floor's enemy
 * lists. Any left mouse press also starts closing it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class toolTip_DDFloorEnemies : MonoBehaviour
{
	#region MonoBehavorious methods
	private void Awake()
	{
		// Starts hidden unless Init already ran, so an Initialize call made before the object woke
		// is not undone.
		if (!m_Init)
			this.gameObject.SetActive(false);
	}

	private void Init()
	{
		if (m_Init)
			return;
		m_Init = true;

		m_Animation = GetComponent<ZoopAnimation>();
	}
	#endregion

	public void Initialize(int floorIndex, GSDraftDungeonFloor floor)
	{
		Init();

		if (gameObject.activeSelf)
		{
			Close();
		}
		else
		{
			// Start the open animation.
			m_Animation.ZoopEvent(true);

			// Assign text from the passed in item
			LocUtil.LocalizeAndAssignText(m_TitleText, floor.floorName);

			// Create the floor battle panels.
			m_BattleSource.gameObject.SetActive(false);

			// Panels from the previous opening are destroyed, so each opening lists only this
			// floor's battles.
			foreach (listItem_DDFloorBattleEnemies rp in m_Battles)
			{
				GameObject.Destroy(rp.gameObject);
			}
			m_Battles.Clear();
			List<List<Character>> battleCharacters = new List<List<Character>>(DraftDungeonManager.MAX_BATTLES_PER_FLOOR);
			DraftDungeonManager.Instance.FindEnemiesForFloor(floorIndex, battleCharacters);

			int count = 1;
			foreach (List<Character> characters in battleCharacters)
			{
				listItem_DDFloorBattleEnemies result = Instantiate(m_BattleSource);
				result.gameObject.SetActive(true);
				result.transform.SetParent(m_BattleSource.transform.parent, false);

				// Battle IDs continue across floors and count starts at 1; with a per-floor
				// maximum of 3, the second battle of floor index 2 gets 2 * 3 + 2 = 8.
				int battleID = (floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR) + count;
				result.Initialize(battleID, characters);

				m_Battles.Add(result);

				count++;
			}
		}
	}

	private void Close()
	{
		// A close request made while an animation is running is dropped.
		if (!m_Animation.IsZooping())
		{
			m_Animation.ZoopEvent(false);
		}
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Close();
		}
	}
}
