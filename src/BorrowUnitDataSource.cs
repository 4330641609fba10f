/*
 * Carries one shared unit, its borrow type and two click callbacks for a ScrollBox2 list entry,
 * and reports listItem_BorrowUnit as the item type to show it with.
 */
using System;

public class BorrowUnitDataSource : ScrollBox2DataSource
{
	public BorrowUnitDataSource(SharedUnit sharedUnit, BorrowedUnitData.BorrowType borrowType, Action<SharedUnit> onBorrowButtonClicked, Action<SharedUnit> onResetButtonClicked)
    {
        SharedUnit = sharedUnit;
        BorrowType = borrowType;
        OnBorrowButtonClicked = onBorrowButtonClicked;
        OnResetButtonClicked = onResetButtonClicked;
    }

    public SharedUnit SharedUnit { get; private set; }
    public BorrowedUnitData.BorrowType BorrowType { get; private set; }
    public Action<SharedUnit> OnBorrowButtonClicked { get; private set; }
    public Action<SharedUnit> OnResetButtonClicked { get; private set; }

    /// <summary>
    /// Clears only the unit; the borrow type and both callbacks stay set.
    /// </summary>
    public void NullifyUnit()
    {
        SharedUnit = null;
    }

    public Type ListItemType()
    {
        return typeof(listItem_BorrowUnit);
    }
}
