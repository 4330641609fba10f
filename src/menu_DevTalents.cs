/*
 * Developer menu that, each time it is enabled, hides its template prefab and fills the scroll box
 * with one entry per unit of the current user.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_DevTalents : GameMenu
{
	[SerializeField]
	private InputField m_Search;

	[SerializeField]
	private GameObject m_Prefab;

	[SerializeField]
	private Transform m_Container;

	[SerializeField]
	private ScrollBox2 m_Scroll;

	#region Unity lifecycle
	override protected void OnEnable()
	{
		base.OnEnable();

		Init();
	}
	#endregion

	private void Init()
	{
		m_Prefab.SetActive(false);

		List<DevTalentScrollBox2DataSource> dataSources = new List<DevTalentScrollBox2DataSource>();

		foreach (Character character in BlitzHelper.currentUser.units.Values)
		{
			int rarity = (int)character.rarity;
			// Units whose rarity gives no unlocked talent column for the value 50 are left out.
			if (GSTalentUnlock.GetUnlockedColumnCount(rarity, 50) > 0)
			{
				dataSources.Add(new DevTalentScrollBox2DataSource(character));
			}
		}

		m_Scroll.AddItems(dataSources, m_Prefab, false);
	}
}
