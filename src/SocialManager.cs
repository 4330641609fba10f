using System;
using UnityEngine;

// The platform's social sign-in (Google Play Games): whether the player is signed in, and the
// platform's id and name for the login request.
public class SocialManager : SingletonWithoutMonoBehaviour<SocialManager>
{
    private const string PVP_LEADERBOARD_PROPERTY = "pvp leaderboard id";

    public bool authenticationSuccessful;
    // The sign-in has been tried once this start (the SocialAccountCheck scene does it).
    public bool userCheckinDone;

    // Takes the platform's sign-in state; the check-in is then done.
    public void Authenticate(Action onDone)
    {
        authenticationSuccessful = Social.localUser.authenticated;
        userCheckinDone = true;
        if (onDone != null)
        {
            onDone();
        }
    }

    public string PlatformID()
    {
        return authenticationSuccessful ? Social.localUser.id : null;
    }

    public string Alias()
    {
        return authenticationSuccessful ? Social.localUser.userName : null;
    }

    public string GetPlatformString()
    {
        return authenticationSuccessful ? "googlePlay" : null;
    }

    // The player's PvP trophies, to the platform's PvP leaderboard (its id is a game property).
    public void ReportPVPScore()
    {
        if (!authenticationSuccessful || BlitzHelper.currentUser == null)
        {
            return;
        }
        Social.ReportScore(BlitzHelper.currentUser.pvpTrophies, GSProperties.ByIdAsString(PVP_LEADERBOARD_PROPERTY), success =>
        {
            if (!success)
            {
                Debug.LogWarning("SocialManager.ReportPVPScore: the platform did not take the score.");
            }
        });
    }

    // The platform's achievements screen, once the player is signed in to it.
    public void ShowAchievements()
    {
        if (authenticationSuccessful)
        {
            Social.ShowAchievementsUI();
        }
    }

    public void Reset()
    {
        authenticationSuccessful = false;
        userCheckinDone = false;
    }
}
