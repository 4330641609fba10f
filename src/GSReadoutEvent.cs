/*
 * Serializable static data for a readout event: item, cap, store visibility and category.
 */
using System;

[Serializable]
public class GSReadoutEvent : GSEvent<GSReadoutEvent>
{
	public int item_id;

	public int cap;

	public bool appear_in_store;

	public ReadoutEvent.ReadoutCategory readoutCategory;
}
