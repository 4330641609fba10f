using System.Linq;

// The player's heroes (BlitzHelper.currentUser.units): tells the listeners when they change.
public static class UnitManager
{
	public delegate void unitsUpdated(Character[] newUnits, string source);
	public static event unitsUpdated OnUnitsUpdate;
	// Raised with only the heroes that were added.
	public static event unitsUpdated OnNewUnitsAdded;

	// The heroes just added to the player's units.
	public static void UnitsAdded(Character[] newUnits, string source)
	{
		if (OnNewUnitsAdded != null)
		{
			OnNewUnitsAdded(newUnits, source);
		}
		if (OnUnitsUpdate != null && BlitzHelper.currentUser != null)
		{
			OnUnitsUpdate(BlitzHelper.currentUser.units.Values.ToArray(), source);
		}
	}

	public static void removeUnit(int unitID, string source)
	{
		if (BlitzHelper.currentUser == null || !BlitzHelper.currentUser.units.Remove(unitID))
		{
			return;
		}
		if (OnUnitsUpdate != null)
		{
			OnUnitsUpdate(BlitzHelper.currentUser.units.Values.ToArray(), source);
		}
	}
}
