// Set on the loading screen's copy, where the prompt waits for open popups instead of the back-button stack.
public partial class AndroidHomeBackButton
{
	public bool m_OnLoadingScreen;
}
