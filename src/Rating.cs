/*
 * Limits app rating prompts per user by keeping the last three rating times as tick strings in
 * PlayerPrefs, keyed by user ID, with 0 used when no user is set. CanRate allows a new rating only
 * when the oldest stored time is at least a year old. Rate shifts the times down one slot and
 * writes the current time into the last slot.
 */
using System;
using UnityEngine;

public class Rating
{
    const int MAX_RATING_COUNT = 3;
    const string RATING_COUNT_PREFS_KEY = "APP_RATING_COUNT_";
    public static int RatingCount
    {
        get
        {
            int userID = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
            return PlayerPrefs.GetInt(RATING_COUNT_PREFS_KEY + userID, 0);
        }
        private set
        {
            int userID = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
            PlayerPrefs.SetInt(RATING_COUNT_PREFS_KEY + userID, value);
        }
    }

    public static bool CanRate()
    {
        // Unset slots read as 0, so a new user can rate at once; after ratings in months 1, 2 and
        // 3, slot 0 holds month 1 and the next rating is allowed in month 13.
        return DateTime.UtcNow.AddYears(-1).Ticks >= GetRatingTime(0);
    }

    public static void Rate()
    {
        if(!CanRate())
        {
            return;
        }

        // Copies slot 1 into 0 and slot 2 into 1, dropping the oldest time.
        for (int i = 0; i < MAX_RATING_COUNT - 1; i++)
        {
            long time = GetRatingTime(i+1);
            SetRatingTime(i, time);
        }

        SetRatingTime(MAX_RATING_COUNT - 1, DateTime.UtcNow.Ticks);
    }

    static long GetRatingTime(int index)
    {
        string ticks = PlayerPrefs.GetString(GetPrefsKey(index), "0");
        // long.Parse throws if the stored string is not a number.
        return long.Parse(ticks);
    }

    static void SetRatingTime(int index, long value)
    {
        PlayerPrefs.SetString(GetPrefsKey(index), value.ToString());
    }

    static string GetPrefsKey(int index)
    {
        int userID = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
        return RATING_COUNT_PREFS_KEY + userID + "_" + index;
    }

    public static void ClearData()
    {
        for (int i = 0; i < MAX_RATING_COUNT; i++)
        {
            // Zeroing every slot makes CanRate true again for the current user.
            SetRatingTime(i, 0);
        }
    }
}
