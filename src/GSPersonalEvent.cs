/*
 * Personal event rows, each triggered by a condition and naming a class ID, a crafting ID and a
 * key ID.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSPersonalEvent : GSStaticData<GSPersonalEvent>
{
	public enum ConditionTrigger
	{
		None = 0,
		CollectHero,
		CompleteBattle,
		PurchasePack,
	}

	public ConditionTrigger condition;
	public int ClassID;
	public int CraftingID;
	public int KeyID;

	public static GSPersonalEvent[] ByCondition(ConditionTrigger condition)
	{
		List<GSPersonalEvent> events = new List<GSPersonalEvent>();
		if (data != null)
		{
			foreach (GSPersonalEvent personalEvent in data.Values)
			{
				if (personalEvent.condition == condition)
				{
					events.Add(personalEvent);
				}
			}
		}

		// Returns a new array in data order, which is empty when nothing matches.
		return events.ToArray();
	}
}
