/*
 * Event record adding the item ID that SharedRewardEvent redeems on click.
 */
using System;
[Serializable]
public class GSSharedRewardEvent : GSEvent<GSSharedRewardEvent>
{
	public int shared_item_id;
}
