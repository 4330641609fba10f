/*
 * Each frame, reads current and maximum stamina from the StaminaManager while a user exists and
 * shows the floored values as "available/capacity". While stamina is below capacity, it also shows
 * a countdown to the next increase. Texts are rewritten only when the floored values or the whole
 * seconds change.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class StaminaBox : MonoBehaviour {
	[SerializeField] private Text txtStam;
	[SerializeField] private Text txtStamTimer;
	
	private float staminaAvailable;
	private float staminaCapacity;

	private float previousAvailable;
	private float previousSeconds;
	private float previousCapacity;

    private void Update() {
	    // Without a user, the last values read are kept.
	    if (BlitzHelper.currentUser != null)
	    {
		    staminaAvailable = Singleton<StaminaManager>.Instance.GetStamina();
		    staminaCapacity = Singleton<StaminaManager>.Instance.GetStaminaMax();
	    }
        float stamAvailFloor = Mathf.Floor(staminaAvailable);
		float stamCapFloor = Mathf.Floor(staminaCapacity);

        if (previousAvailable != stamAvailFloor || previousCapacity != stamCapFloor)
        {
            previousAvailable = stamAvailFloor;
            previousCapacity = stamCapFloor;
            txtStam.text = stamAvailFloor + "/" + stamCapFloor;
        }

		txtStamTimer.gameObject.SetActive( stamAvailFloor < stamCapFloor );

	    if (txtStamTimer.gameObject.activeSelf)
	    {
		    // Rounded up to whole seconds. The minutes are taken modulo one hour, so hours are
		    // dropped. For example, 3725 seconds displays as "2:05".
		    int seconds = Mathf.CeilToInt(Singleton<StaminaManager>.Instance.GetSecondsUntilStamIncrease());

		    if (previousSeconds != seconds)
		    {
			    previousSeconds = seconds;
			    int minutes = (seconds % 3600) / 60;
			    int remainder_seconds = seconds % 60;

			    txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes, remainder_seconds);
		    }
	    }
	}
}
