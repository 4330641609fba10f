using UnityEngine;
using DB;

public partial class StaminaManager : Singleton<StaminaManager>
{
	public delegate void staminaUpdated(float oldValue, float newValue, string source);
	public static event staminaUpdated OnStaminaUpdate;

	public void UpdateStamina(float stamina, long staminaTimestamp, string source)
	{
		float oldValue = GetStamina();

		// The event is skipped while the timestamp is still zero, so the first value set raises no
		// update.
		if(this.staminaTimestamp != 0 && OnStaminaUpdate != null)
			OnStaminaUpdate(oldValue, stamina, source);

		this.stamina = stamina;
		this.staminaTimestamp = staminaTimestamp;

	}

	public float GetStamina()
	{
		// Stamina above the cap is returned as is: it neither regenerates nor gets clamped down.
		if(stamina > GetStaminaMax())
			return stamina;

		//get amount of time since stamina last updated.  Calculate amount of stamina gained over that time
		long secondsSinceLastUpdate = DBTimeHelper.GetCurrentDBTimestamp() - staminaTimestamp;

		// Timestamps slightly ahead of the DB clock count as no elapsed time; the error is logged
		// once per instance.
		if(secondsSinceLastUpdate < 0)
		{
			if(secondsSinceLastUpdate < -10 && !errorShown)
			{
				//if more than 10 seconds, we have a problem.  Show error message.
				Debug.LogError("Current DB timestamp thinks it's before the latest stamina timestamp.  This should not be able to happen.\nCurrent DB timestamp: " + DBTimeHelper.GetCurrentDBTimestamp() + "  stamina timestamp: " + staminaTimestamp + "\nignoring negative seconds.");
				errorShown = true;
			}
			secondsSinceLastUpdate = 0;
		}

		// Example: 10 stamina, 30 seconds elapsed, 0.1 per second gives 13 before the cap.
		float updatedStamina = stamina + secondsSinceLastUpdate * GSProperties.ByIdAsFloat("stamina regeneration per second");

		return Mathf.Min(updatedStamina, GetStaminaMax());

	}


	public int GetStaminaMax()
	{
		// With no current user, the level 1 cap is used.
		int currentLevel = BlitzHelper.currentUser == null ? 1 : BlitzHelper.currentUser.GetLevel();

		return AccountLevelDB.GetAccountLevelData(currentLevel).maxStamPVE;

	}


	public float GetSecondsUntilFullStam()
	{
		//get amount of time required to get current missing stamina amount
		float difference = GetStaminaMax() - GetStamina();
		// Negative when stamina is over the cap.
		return difference / GSProperties.ByIdAsFloat("stamina regeneration per second");
	}


	public float GetSecondsUntilStamIncrease()
	{
		//get the number of seconds required to gain one stamina unit
		float staminaIncreaseInterval = 1 / GSProperties.ByIdAsFloat("stamina regeneration per second");

		float stamina = GetStamina();
		float fractionalStamina = stamina - Mathf.Floor(stamina);

		// Example: a 0.1 rate gives a 10 second interval; at 4.3 stamina, 10 - 3 = 7 seconds
		// remain.
		return staminaIncreaseInterval - staminaIncreaseInterval*fractionalStamina;

	}

}
