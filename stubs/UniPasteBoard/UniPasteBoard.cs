// Stands in for the UniPasteBoard clipboard plugin: there is no system clipboard here, so the text
// is kept in memory.
public static class UniPasteBoard
{
    private static string s_Text = string.Empty;

    public static void SetClipBoardString(string text)
    {
        s_Text = text ?? string.Empty;
    }

    public static string GetClipBoardString()
    {
        return s_Text;
    }
}
