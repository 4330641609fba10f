// How a hero shows in the collection; the order is the sort order and the flag image index.
public enum HeroState
{
	None,
	New,
	ComingSoon,
	LimitedTime,
	Locked,
	InKeys,
	Hidden,
	Invalid
}
