using System;
using System.Collections.Generic;

// Keeps the heroes (units) of the signed-in user and tells the menus when the list changes.
public static class UnitManager
{
	public delegate void unitsUpdated(Character[] newUnits, string source);

	public static event unitsUpdated OnUnitsUpdate;
	public static event unitsUpdated OnNewUnitsAdded;

	public static void removeUnit(int unitID, string source)
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.units == null)
		{
			return;
		}
		if (BlitzHelper.currentUser.units.Remove(unitID) && OnUnitsUpdate != null)
		{
			OnUnitsUpdate(new Character[0], source);
		}
	}
}
