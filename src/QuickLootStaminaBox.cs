/*
 * Quick-loot stamina display, polled every frame. It shows the floored current and max stamina
 * and, while below max, a minutes:seconds countdown to the next increase. Text is rewritten only
 * when the shown numbers change.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuickLootStaminaBox : MonoBehaviour
{
    [SerializeField] private Text txtStam = null;
    [SerializeField] private Text txtStamTimer = null;

    private float staminaAvailable;
    private float staminaCapacity;
    private float previousAvailable;
    private float previousCapacity;
    private float previousSeconds;

    // Update is called once per frame
    void Update()
    {
        // With no current user, the last fetched values are reused.
        if (BlitzHelper.currentUser != null)
        {
            staminaAvailable = QuickLootStaminaManager.Instance.GetQuickLootStamina();
            staminaCapacity = QuickLootStaminaManager.Instance.GetQuickLootStaminaMax();
        }

        float curStaminaInt = Mathf.Floor(staminaAvailable);
        float maxStaminaInt = Mathf.Floor(staminaCapacity);
        
        // The previous values start at 0, so a first reading of 0/0 writes no text.
        if (previousAvailable != curStaminaInt || previousCapacity != maxStaminaInt)
        {
            previousAvailable = curStaminaInt;
            previousCapacity = maxStaminaInt;
            txtStam.text = string.Format("" + curStaminaInt + "/" + maxStaminaInt);
        }

        txtStamTimer.gameObject.SetActive(curStaminaInt < maxStaminaInt);

        if (txtStamTimer.gameObject.activeSelf)
        {
            // Rounded up, so 124.2 seconds becomes 125.
            int sec = Mathf.CeilToInt(QuickLootStaminaManager.Instance.GetSecondsUntilQuickLootStamIncrease());
            if (previousSeconds != sec)
            {
                previousSeconds = sec;
                // Minutes within the hour. For example, 125 seconds gives 2 minutes and 5 seconds,
                // shown as "2:05".
                int mins = sec % 3600 / 60;
                int secs = sec % 60;
                txtStamTimer.text = string.Format("{0:0}:{1:00}", mins, secs);
            }
        }
    }
}
