// Lengths of time in seconds.
public static class DateUtil
{
	public const int SECONDS_DAY = 24 * 60 * 60;
}
