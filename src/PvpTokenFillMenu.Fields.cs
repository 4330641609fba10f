using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The PvP win-token fill's scene references and state: the bar that fills from the last count of
// wins toward the next reward, the coin that flies in, and the waits before filling and closing.
public partial class PvpTokenFillMenu
{
	public Image progressBar;
	public Text txtProgress;
	public Image flyingCoin;
	public float timeWaitToFill;
	public float timeTillClose;

	private KeyValuePair<int, int> winTierValues;
	private float fillVal;
	private float targetFillVal;
	private Vector2 flyingCoinEndPos;
}
