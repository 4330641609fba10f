using System.Collections.Generic;
using System.Linq;
using ServerObjects;

// The player's heroes (BlitzHelper.currentUser.units): tells the listeners when they change.
public static class UnitManager
{
	public delegate void unitsUpdated(Character[] newUnits, string source);
	public static event unitsUpdated OnUnitsUpdate;
	// Raised with only the heroes that were added.
	public static event unitsUpdated OnNewUnitsAdded;

	// The heroes' records changed (ServerResponder).
	public static void UnitsUpdated(string source)
	{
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

	// Heroes the server added (a response's unitsAdded) join the player's heroes.
	public static void UnitsAdded(Dictionary<int, unitDataObj> added, string source)
	{
		List<Character> newUnits = new List<Character>();
		foreach (unitDataObj unit in added.Values)
		{
			Character character = Character.FromCharacter(GSCharacter.ByClassID(unit.classID), unit.exp, unit.rank, unit.unitID, null, unit.unitKeys);
			if (character != null)
			{
				BlitzHelper.currentUser.units[unit.unitID] = character;
				newUnits.Add(character);
			}
		}
		if (OnNewUnitsAdded != null)
		{
			OnNewUnitsAdded(newUnits.ToArray(), source);
		}
		if (OnUnitsUpdate != null)
		{
			OnUnitsUpdate(BlitzHelper.currentUser.units.Values.ToArray(), source);
		}
	}
}
