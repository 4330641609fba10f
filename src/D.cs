// The on-screen debug box: DebugCanvasManager registers itself here when it starts.
public static class D
{
    public static DebugCanvasManager dcm;

    // Adds a line to the debug box, when there is one.
    public static void LogToScreen(string text)
    {
        if (dcm != null)
        {
            dcm.addText(text);
        }
    }
}
