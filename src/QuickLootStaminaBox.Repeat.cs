/*
 * Each frame, shows quick-loot stamina as floored current/max and, while below max, a countdown to
 * the next point. Text is rewritten only when the displayed values change, which the previous*
 * fields track.
 */
using UnityEngine;

public partial class QuickLootStaminaBox : MonoBehaviour
{
	private void Update()
	{
		// Without a current user, the last fetched values are kept.
		if (BlitzHelper.currentUser != null)
		{
			staminaAvailable = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
			staminaCapacity = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStaminaMax();
		}
		float flooredAvailable = Mathf.Floor(staminaAvailable);
		float flooredCapacity = Mathf.Floor(staminaCapacity);
		if (previousAvailable != flooredAvailable || previousCapacity != flooredCapacity)
		{
			previousAvailable = flooredAvailable;
			previousCapacity = flooredCapacity;
			txtStam.text = flooredAvailable + "/" + flooredCapacity;
		}
		txtStamTimer.gameObject.SetActive(flooredAvailable < flooredCapacity);
		if (!txtStamTimer.gameObject.activeSelf)
		{
			return;
		}
		int secondsLeft = Mathf.CeilToInt(Singleton<QuickLootStaminaManager>.Instance.GetSecondsUntilQuickLootStamIncrease());
		if (previousSeconds != secondsLeft)
		{
			previousSeconds = secondsLeft;
			// Hours are dropped: 3725 seconds gives 3725 % 3600 = 125, which is 2 minutes and 5
			// seconds, shown as 2:05.
			int minutes = secondsLeft % 3600 / 60;
			int seconds = secondsLeft % 60;
			txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes, seconds);
		}
	}
}
