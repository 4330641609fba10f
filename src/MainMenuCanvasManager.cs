/*
 * Turns the find-match and quit UI actions into C# events for other code to subscribe to.
 */
using UnityEngine;

public partial class MainMenuCanvasManager : MonoBehaviour
{
	public event MainMenuCanvasManager.FindMatchEvent findMatchEvent;

	public event MainMenuCanvasManager.QuitEvent quitEvent;

	public void findMatchPressed()
	{
		Debug.Log("find match pressed", null);
		// An event with no subscribers is null, so it is checked before being raised.
		if (this.findMatchEvent != null)
		{
			this.findMatchEvent();
		}
	}

	public void quitPressed()
	{
		Debug.Log("quit pressed", null);
		if (this.quitEvent != null)
		{
			this.quitEvent();
		}
	}
}
