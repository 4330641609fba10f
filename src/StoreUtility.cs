/// <summary>
/// Groups a digit string in threes from the right with spaces, so "1234567" becomes "1 234 567".
/// </summary>
public class StoreUtility
{
    public static string FormatStoreCostString(string s)
    {
        //Insert a whitespace delimiter every 3 characters
        int i = 0;
        for (int j = s.Length - 1; j > 0; j--)
        {
            i++;
            if (i % 3 == 0)
                s = s.Insert(j, " ");
        }

        return s;
    }
}
