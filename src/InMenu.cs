// The menu a reward tooltip is opened from.
public enum InMenu
{
	Titan
}
