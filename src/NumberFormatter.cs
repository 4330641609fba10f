/// <summary>
/// Turns a positive integer into its English ordinal, e.g. 1 to "1st", 22 to "22nd", 113 to
/// "113th"; zero and negatives come back as plain digits.
/// </summary>
public class NumberFormatter
{
    public static string AddOrdinal(int num)
    {
        if (num <= 0)
            return num.ToString();

        switch (num % 100)
        {
            case 11:
            case 12:
            case 13:
                return num + "th";
        }

        switch (num % 10)
        {
            case 1:  return num + "st";
            case 2:  return num + "nd";
            case 3:  return num + "rd";
            default: return num + "th";
        }
    }
}
