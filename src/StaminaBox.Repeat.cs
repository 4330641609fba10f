/*
 * Each frame, while a user exists, reads stamina and its maximum and shows them floored as
 * "available/max". While stamina is below max, it also shows the time until the next increase as
 * minutes and seconds. Texts are rewritten only when the shown value changes.
 */
using Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class StaminaBox : MonoBehaviour
{
    private void Update()
    {
        if (BlitzHelper.currentUser != null)
        {
            staminaAvailable = StaminaManager.Instance.GetStamina();
            staminaCapacity = StaminaManager.Instance.GetStaminaMax();
        }
        
        float tempAvail =  Mathf.Floor(staminaAvailable);
        float tempCap = Mathf.Floor(staminaCapacity); 

            if (previousAvailable != tempAvail || previousCapacity != tempCap)            
            {
                previousAvailable = tempAvail;
                previousCapacity = tempCap;
                txtStam.text = "" + tempAvail + "/" + tempCap; ;
            }

        txtStamTimer.gameObject.SetActive(tempAvail < tempCap);
        
        if (txtStamTimer.gameObject.activeSelf)
        {
            // Rounded up so 0.2 s left shows as 1 second rather than 0.
            int seconds = Mathf.CeilToInt(StaminaManager.Instance.GetSecondsUntilStamIncrease());    
            
            if (previousSeconds != seconds)
            {
                previousSeconds = seconds;
                // Hours are dropped: 125 seconds shows "2:05", and so does 3725.
                int minutes = (seconds % 3600) / 60;
                int secs = seconds % 60;
                txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes, secs);
            }
        }
    }
}
