// The chest skins of the reward sequence, and the event fired when a sequence ends. Skins from
// PVP on are the PVP tier chests: tier 1 is PVP, each higher tier the next value.
public partial class RewardSequenceScreen
{
	public enum Skintype
	{
		None = 0,
		Treasure = 1,
		Medium = 2,
		Hard = 3,
		Events = 4,
		Corbie = 5,
		GotachBox = 6,
		TOC = 7,
		PVP = 8
	}

	public delegate void RewardSquenceCompleted();
}
