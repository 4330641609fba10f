/*
 * Builds a debug menu when it is enabled and the ad unit manager has been initialized. It creates
 * one listItem_DevAdUnit row for each ad unit in static data, and does this only once.
 */
using System.Collections.Generic;
using UnityEngine;

public class menu_DevAdUnits : GameMenu
{
	[SerializeField]
	private GameObject m_AdUnitListItemPrefab;

	[SerializeField]
	private RectTransform m_AdUnitParent;

	private bool m_SetupComplete;

	protected override void OnEnable()
	{
		base.OnEnable();
		// While the manager is uninitialized no rows are built, and the next enable tries again.
		if (!Singleton<AdUnitManager>.Instance.Initialized)
		{
			return;
		}
		Setup();
	}

	private void Setup()
	{
		if (!m_SetupComplete)
		{
			// The template is activated so that its clones start active, then deactivated
			// afterwards so the template itself stays hidden.
			m_AdUnitListItemPrefab.SetActive(value: true);
			foreach (KeyValuePair<string, GSAdUnit> datum in GSStaticData<GSAdUnit>.data)
			{
				GameObject obj = UnityEngine.Object.Instantiate(m_AdUnitListItemPrefab, m_AdUnitParent, worldPositionStays: false);
				listItem_DevAdUnit listItem = obj.GetComponent<listItem_DevAdUnit>();
				listItem.Setup(datum.Key);
			}
			m_AdUnitListItemPrefab.SetActive(value: false);
			m_SetupComplete = true;
		}
	}
}
