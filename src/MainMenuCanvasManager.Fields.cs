// The handlers that findMatchPressed and quitPressed raise: both take nothing and return nothing.
public partial class MainMenuCanvasManager
{
	public delegate void FindMatchEvent();

	public delegate void QuitEvent();
}
