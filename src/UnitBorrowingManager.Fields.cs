using System.Collections.Generic;

// What UnitBorrowingManager keeps: the units each user shares (by user ID), the borrowed units by
// borrow and user type, the open unit requests, and how many units the local user may share.
public partial class UnitBorrowingManager
{
	// A request is remembered as seen under its user type and user ID.
	private static readonly string REQUEST_SEEN_KEY_FORMAT = "UNIT_REQUEST_SEEN_{0}_{1}";

	// Only grows with the server's replies (unitBorrowing.maxSharedUnits).
	public int MaxSharedUnits { get; private set; }

	private Dictionary<int, List<SharedUnit>> m_SharedUnits;
	private Dictionary<BorrowedUnitData.BorrowType, Dictionary<BorrowedUnitData.UserType, List<BorrowedUnitData>>> m_BorrowedUnitData;
	private Dictionary<BorrowedUnitData.UserType, Dictionary<int, RequestedUnit>> m_RequestedUnits;
}
