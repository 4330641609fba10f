using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The share-units menu's scene references and state: the slots of the units the player shares, the
// list of units he may share with its affinity filter, and the user type shared with.
public partial class Menu_ShareUnits
{
	[SerializeField] private Text m_InfoText;
	[SerializeField] private Button m_RulesButton;
	[SerializeField] private ScrollRect m_SharedUnitsScrollRect;
	[SerializeField] private GameObject m_SharedUnitPrefab;
	[SerializeField] private ScrollBox2 m_ShareableUnitsScrollBox;
	[SerializeField] private GameObject m_ShareableUnitPrefab;
	[SerializeField] private SortHeroesButton[] m_FilterButtons;

	private BorrowedUnitData.UserType m_UserType;
	private List<listItem_SharedUnit> m_SharedUnitItems;
	private List<BatchSharedUnit> m_BatchSharedUnits;
	private string m_FilterAffinity;
}
