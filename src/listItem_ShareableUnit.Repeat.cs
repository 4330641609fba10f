/*
 * Shows one of the player's own units in a scroll list with its portrait, and passes that unit to
 * the data source's callback on a press, if a callback is set.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class listItem_ShareableUnit : MonoBehaviour, ScrollBox2ListItem<ShareableUnitDataSource>
{
	private ShareableUnitDataSource m_DataSource;
	private Unit m_Unit;

	void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(ShareableUnitDataSource data)
	{
		m_DataSource = data;
		m_Unit = m_DataSource.Unit;

		m_CharacterPortrait.InitializeCharacter(m_Unit);
	}
		
	private void OnButtonClicked()
	{
		if (m_DataSource.OnButtonClicked != null)
			m_DataSource.OnButtonClicked(m_Unit);
	}
}
