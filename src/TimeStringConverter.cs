using System.Text;

/// <summary>
/// Writes a number of seconds as a short time for timers: with letters, the two largest units
/// (3700 s is "1h 1m"); with dashes, hours-minutes-seconds.
/// </summary>
public static class TimeStringConverter
{
	public enum timeFormat
	{
		dayHourMinSec_Letters,
		dayHourMinSec_Letters_ShowZeros,
		hourMinSec_Dashes
	}

	private const int MINUTE = 60;
	private const int HOUR = 60 * MINUTE;
	private const int DAY = 24 * HOUR;

	// Negative seconds (a time already past) show as zero. Letters are the usual format.
	public static string SecToString(int seconds, timeFormat format = timeFormat.dayHourMinSec_Letters)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}

		if (format == timeFormat.hourMinSec_Dashes)
		{
			return string.Format("{0:00}-{1:00}-{2:00}", seconds / HOUR, (seconds % HOUR) / MINUTE, seconds % MINUTE);
		}

		int[] values = { seconds / DAY, (seconds % DAY) / HOUR, (seconds % HOUR) / MINUTE, seconds % MINUTE };
		string[] letters = { "d", "h", "m", "s" };
		bool showZeros = format == timeFormat.dayHourMinSec_Letters_ShowZeros;

		// The largest unit present leads; the next unit follows it, when it is not zero or zeros
		// are shown.
		int first = 0;
		while (first < values.Length - 1 && values[first] == 0)
		{
			++first;
		}

		var text = new StringBuilder();
		text.Append(values[first]).Append(letters[first]);
		int second = first + 1;
		if (second < values.Length && (showZeros || values[second] != 0))
		{
			text.Append(' ').Append(values[second]).Append(letters[second]);
		}
		return text.ToString();
	}
}
