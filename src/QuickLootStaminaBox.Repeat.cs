using UnityEngine;

public partial class QuickLootStaminaBox : MonoBehaviour
{
	private void Update()
	{
		// Without a current user the last known values are kept and shown.
		if (BlitzHelper.currentUser != null)
		{
			staminaAvailable = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
			staminaCapacity = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStaminaMax();
		}
		float num = Mathf.Floor(staminaAvailable);
		float num2 = Mathf.Floor(staminaCapacity);
		// The label is rebuilt only when the floored numbers change, avoiding a new string every
		// frame.
		if (previousAvailable != num || previousCapacity != num2)
		{
			previousAvailable = num;
			previousCapacity = num2;
			txtStam.text = num + "/" + num2;
		}
		// The refill timer shows only while below capacity.
		txtStamTimer.gameObject.SetActive(num < num2);
		if (!txtStamTimer.gameObject.activeSelf)
		{
			return;
		}
		int num3 = Mathf.CeilToInt(Singleton<QuickLootStaminaManager>.Instance.GetSecondsUntilQuickLootStamIncrease());
		if (previousSeconds != num3)
		{
			previousSeconds = num3;
			// Hours are dropped: 3725 seconds gives 2 minutes and 5 seconds, shown as "2:05".
			int num4 = num3 % 3600 / 60;
			int num5 = num3 % 60;
			txtStamTimer.text = string.Format("{0:0}:{1:00}", num4, num5);
		}
	}
}
