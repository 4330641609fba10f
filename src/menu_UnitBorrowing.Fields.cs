using System;
using UnityEngine;
using UnityEngine.UI;

// The unit borrowing menu's scene references and state: the list of units offered, the request and
// find-friends buttons, and what the caller asked for (restriction, borrow and user type).
public partial class menu_UnitBorrowing
{
	public ScrollBox2 m_ScrollBox;
	public GameObject m_UnitBorrowPrefab;
	public Button m_RulesButton;
	public Button m_RequestUnitButton;
	public Button m_FindFriendsButton;
	public GameObject m_NoFriendsContainer;
	public GameObject m_NoUnitsContainer;

	private CharacterRestriction m_Restriction;
	private BorrowedUnitData.BorrowType m_BorrowType;
	private BorrowedUnitData.UserType m_UserType;
	private Action<SharedUnit> m_OnUnitChosenCallback;
	private bool m_UnitRequested;
}
