/*
 * Keeps quick loot stamina as a last known value plus the DB timestamp it was recorded at, and
 * derives the current value on demand. The derived value adds regeneration for the elapsed time
 * and is capped at the account level's maximum. UpdateQuickLootStamina replaces the stored pair
 * and raises OnQuickLootStaminaUpdate with the previous derived value, the new value and the
 * source. The timing helpers build on GetQuickLootStamina and the same per-second rate.
 */
using UnityEngine;
using DB;

public partial class QuickLootStaminaManager : Singleton<QuickLootStaminaManager>
{
    public delegate void quickLootStaminaUpdated(float oldValue, float newValue, string source);

    public static event quickLootStaminaUpdated OnQuickLootStaminaUpdate;

    public void UpdateQuickLootStamina(float quickLootStamina, long quickLootStaminaTimestamp, string source)
    {
        // A zero timestamp means no value has been stored yet, so the first update raises no
        // event.
        if (this.quickLootStaminaTimestamp != 0 && OnQuickLootStaminaUpdate != null)
        {
            OnQuickLootStaminaUpdate(GetQuickLootStamina(), quickLootStamina, source);
        }

        this.quickLootStamina = quickLootStamina;
        this.quickLootStaminaTimestamp = quickLootStaminaTimestamp;
    }

    public float GetQuickLootStamina()
    {
        // Stamina already above the maximum is returned unchanged, with no regeneration or
        // capping.
        if (quickLootStamina > GetQuickLootStaminaMax())
        {
            return quickLootStamina;
        }

        long timeStampDiff = DBTimeHelper.GetCurrentDBTimestamp() - quickLootStaminaTimestamp;
        if (timeStampDiff < 0)
        {
            // Skew of up to 10 is ignored silently and larger skew is logged once per manager;
            // either way no regeneration is counted.
            if (timeStampDiff < -10 && !errorShown)
            {
                Debug.LogError("Current DB timestamp thinks it's before the latest quickLootStamina timestamp.  This should not be able to happen." +
                    "\nCurrent DB timestamp: " + DBTimeHelper.GetCurrentDBTimestamp() +
                    "  quickLootStamina timestamp: " + quickLootStaminaTimestamp +
                    "\nignoring negative seconds.");
                errorShown = true;
            }
            timeStampDiff = 0;
        }

        // Example: a stored 3 with 20 seconds elapsed at 0.1 per second gives 5, before the level
        // maximum is applied.
        float currentQuickLootStamina = this.quickLootStamina + (timeStampDiff * GSProperties.ByIdAsFloat("quick loot stamina regeneration per second"));
        return Mathf.Min(currentQuickLootStamina, GetQuickLootStaminaMax());
    }

    public int GetQuickLootStaminaMax()
    {
        // Without a current user, the level 1 maximum is used.
        int level = BlitzHelper.currentUser == null ? 1 : BlitzHelper.currentUser.GetLevel();
        return AccountLevelDB.GetAccountLevelData(level).maxStamQuickLoot;
    }

    /// <summary>
    /// Returns the number of seconds until full sta.
    /// </summary>
    public float GetSecondsUntilFullQuickLootStam()
    {
        float quickLootStaminaToGive = GetQuickLootStaminaMax() - GetQuickLootStamina();

        return quickLootStaminaToGive / GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
    }

    /// <summary>
    /// Returns the number of seconds until the next quickLoot stam increases
    /// </summary>
    public float GetSecondsUntilQuickLootStamIncrease()
    {
        float gainPerSecond = GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
        // A zero rate makes the time per point float.MaxValue instead of dividing by zero.
        float oneStamPer = gainPerSecond != 0
                        ? 1.0f / gainPerSecond
                        : float.MaxValue;

        float currentSta = GetQuickLootStamina();
        float remainder  = currentSta - Mathf.Floor(currentSta);

        // Example: at a rate of 0.1, one point takes 10 seconds; at 4.3 stamina the remainder 0.3
        // leaves 10 - 3 = 7 seconds.
        return oneStamPer - (oneStamPer * remainder);
    }
}
