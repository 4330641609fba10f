/*
 * Serializable record of a schedule's event and its available item IDs.
 */
using System;

[Serializable]
public class StoreEventProgress
{
	public string scheduleID;
	public string eventID;
	public string[] availableItemIDs = new string[0];
}
