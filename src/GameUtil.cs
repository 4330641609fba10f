/// @file GameUtil.cs
/// A collection of static game-related methods.  The static class name also importantly matches the filename.
using System;
using System.Globalization;
using Core;
using UnityEngine;

using UnityEngine.UI;
using Spine.Unity;

public static class GameUtil
{
    /// <summary>
    /// A new NumberFormatInfo is built on every read, so callers never share or mutate one
    /// instance; group size stays the invariant default of three, e.g. 1234567 becomes "1 234 567".
    /// </summary>
    public static NumberFormatInfo SPACE_SEPARATED_NUMBER_FORMAT { get { return new NumberFormatInfo { NumberGroupSeparator = " " };  }}   // Just space as delimiter, not commas (en-US) or periods (de-DE).
    public static readonly float LOADING_SPINNER_THRESHOLD_DURATION = 0.25f;


    /// <summary>
    /// Key slots are game mode, unit index and sub type, e.g. mode 2, index 0, sub type "A" gives
    /// "HERO_PICKER_UNIT_ID_IN_2_0_A".
    /// </summary>
    static string HeroPickerSavedUnits = "HERO_PICKER_UNIT_ID_IN_{0}_{1}_{2}";
    /// <summary>
    /// Stored and returned when no valid hero is saved for a slot.
    /// </summary>
    static int INVALID_ID = -1;


    /// Find the longest time that any particle in any of the system's emitters live.
    public static float GetParticleSystemMinMaxCurveDuration(ParticleSystem particleSystem, ParticleSystem.MinMaxCurve minMaxCurve)
    {
        float longestDuration = 0f;

        // Returns the upper bound of the curve, so random ranges report their maximum rather than
        // an average.
        switch (minMaxCurve.mode)
        {
            case ParticleSystemCurveMode.Constant:
                longestDuration = minMaxCurve.constant;
                break;
            case ParticleSystemCurveMode.TwoConstants:
                longestDuration = minMaxCurve.constantMax;
                break;
            case ParticleSystemCurveMode.Curve:
                // A curve with no keys leaves the result at 0.
                for (int keyIndex = 0; keyIndex < minMaxCurve.curve.keys.Length; keyIndex++)
                {
                    longestDuration = Mathf.Max(longestDuration, minMaxCurve.curve.keys[keyIndex].value * minMaxCurve.curveMultiplier);
                }
                break;
            case ParticleSystemCurveMode.TwoCurves:
                for (int keyIndex = 0; keyIndex < minMaxCurve.curveMax.keys.Length; keyIndex++)
                {
                    longestDuration = Mathf.Max(longestDuration, minMaxCurve.curveMax.keys[keyIndex].value * minMaxCurve.curveMultiplier);
                }
                break;
            default:
                // Unknown modes are logged and treated as a zero duration.
                Debug.LogError("GameUtil.ParticleSystemMinMaxCurveDuration: MinMaxCurve on particle system named \"" + particleSystem.gameObject.name +
                    "\" has the unrecognized mode " + minMaxCurve.mode.ToString() + ".");
                break;
        }

        return longestDuration;
    }



    /// Finds the longest amount of time that any particle in any of the particle system's emitters live and returns it.
    public static float CalculateParticalSystemLifetime(GameObject gameObject, float ignoreBeyondThisLimit = -1f)
    {
        float longestParticleLifetime = 0f;
        ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

        // The result is the maximum over all systems; systems beyond the limit are skipped, not
        // clamped.
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            // Constantly spawning, or is bursting?
            if (Util.Approximately(GetParticleSystemMinMaxCurveDuration(particleSystem, particleSystem.emission.rateOverTime.constant), 0f))
            {
                // Find the longest-living particle of all the bursts.
                for (int burstIndex = 0; burstIndex < particleSystem.emission.burstCount; burstIndex++)
                {
                    ParticleSystem.Burst burst = particleSystem.emission.GetBurst(burstIndex);
                    // Each burst's end is its fire time plus the longest start lifetime, e.g. a
                    // burst at 0.5 with lifetime up to 2 ends at 2.5.
                    float burstLifetime = burst.time + GetParticleSystemMinMaxCurveDuration(particleSystem, particleSystem.main.startLifetime);

                    // A negative limit means no limit; otherwise only values strictly below it
                    // count.
                    if (ignoreBeyondThisLimit < 0 || burstLifetime < ignoreBeyondThisLimit)
                    {
                        longestParticleLifetime = Mathf.Max(longestParticleLifetime, burstLifetime);
                    }
                }
            }
            else
            {
                // Longest start delay + duration + particle life.
                float constantSystemLifetime = GetParticleSystemMinMaxCurveDuration(particleSystem, particleSystem.main.startDelay) + particleSystem.main.duration + GetParticleSystemMinMaxCurveDuration(particleSystem, particleSystem.main.startLifetime);

                if (ignoreBeyondThisLimit < 0 || constantSystemLifetime < ignoreBeyondThisLimit)
                {
                    longestParticleLifetime = Mathf.Max(longestParticleLifetime, constantSystemLifetime);
                }
            }
        }

        return longestParticleLifetime;
    }


    /// Finds the longest amount of time that any particle or object stays in the effect container.
    /// Returns 0 if the gameobject is null.
    public static float CalculateEffectLifetime(GameObject gameObject, float ignoreBeyondThisLimit = -1f)
    {
        if (gameObject == null)
        {
            return 0f;
        }

        // Particle systems.
        float longestDuration = CalculateParticalSystemLifetime(gameObject, ignoreBeyondThisLimit);

        // Skeleton animations.
        SkeletonGraphic[] skeletonGraphics = gameObject.GetComponentsInChildren<SkeletonGraphic>();
        foreach (SkeletonGraphic skeletonGraphic in skeletonGraphics)
        {
            // Only track 0 is inspected; animations on other tracks do not extend the lifetime.
            Spine.TrackEntry trackEntry = skeletonGraphic.AnimationState.GetCurrent(0);

            if (trackEntry != null)
            {
                // Dividing by time scale converts animation time to real time, e.g. endTime 3 at
                // timeScale 2 gives 1.5 seconds. A time scale of 0 yields infinity, which only the
                // limit filters out.
                float skeletonDuration = trackEntry.endTime / skeletonGraphic.timeScale;

                if (ignoreBeyondThisLimit < 0 || skeletonDuration < ignoreBeyondThisLimit)
                {
                    longestDuration = Mathf.Max(longestDuration, skeletonDuration);
                }
            }
        }

        // Skeleton animations.
        SkeletonAnimation[] skeletonAnimations = gameObject.GetComponentsInChildren<SkeletonAnimation>();
        foreach (SkeletonAnimation skeletonAnimation in skeletonAnimations)
        {
            Spine.TrackEntry trackEntry = skeletonAnimation.state.GetCurrent(0);

            if (trackEntry != null)
            {
                float skeletonDuration = trackEntry.endTime / skeletonAnimation.timeScale;

                if (ignoreBeyondThisLimit < 0 || skeletonDuration < ignoreBeyondThisLimit)
                {
                    longestDuration = Mathf.Max(longestDuration, skeletonDuration);
                }
            }
        }

        return longestDuration;
    }

    /// Takes an integer and returns a version formatted with commas (for thousands), using the app's formatting rules.
    public static string FormatNumber( long number )
    {
        // "N0" drops decimals and groups thousands with the space separator.
        return number.ToString( "N0", SPACE_SEPARATED_NUMBER_FORMAT );
    }

    /// Takes an integer and returns a version formatted with commas (for thousands), using the app's formatting rules.
    public static string FormatNumber(int number)
    {
        return number.ToString("N0", SPACE_SEPARATED_NUMBER_FORMAT);
    }


    /// Takes an integer and returns a version formatted with commas (for thousands), using the app's formatting rules.  Floors the float
    /// before converting to string.
    public static string FormatNumber(float number)
    {
        // Flooring goes toward negative infinity, so -1.5 becomes -2; values outside the int range
        // do not fit.
        return FormatNumber(Mathf.FloorToInt(number));
    }


    /// <summary>
    /// Returns only the y coordinate of a cubic Bezier from (0,0) to (1,1), using t directly rather
    /// than solving x for t, so p1x and p2x have no effect.
    /// </summary>
    public static float CubicBezier(float t, float p1x, float p1y, float p2x, float p2y)
    {
        float invT = 1f - t;
        // t = 0 gives 0 and t = 1 gives 1 regardless of the control points.
        return 3f * invT * invT * t * p1y + 3f * invT * t * t * p2y + t * t * t;
    }

    /// <summary>
    /// Reinterprets text whose UTF-8 bytes were read as code page 1252 chars back into the proper
    /// characters; EncodeNonAsciiString performs the reverse mapping.
    /// </summary>
    public static string DecodeNonAsciiString(string str)
    {
        System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);
        return System.Text.Encoding.UTF8.GetString(iso.GetBytes(str));
    }

    public static string EncodeNonAsciiString(string str)
    {
        System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);
        return iso.GetString(System.Text.Encoding.UTF8.GetBytes(str));
    }

    public static bool isDateWithin(DateTime dateTime, DateTime start, DateTime end)
    {
        // If the start is less than or equal to the date, and the date is less than or equal to (is not greater than) the end, 
        // the date is within the range:
        return ((dateTime.CompareTo(start) >= 0 && !(dateTime.CompareTo(end) > 0)));
    }





    #region Android JNI

    /// On Android only, finds the running Android SDK's level or version.  Example version is 25 for Android SDK 25 (Android 7.1.1, Nougat).
    public static int GetAndroidSDKLevel()
    {
        // Calls through JNI, so this works only on an Android device.
        IntPtr ClassPtr = AndroidJNI.FindClass("android.os.Build$VERSION");
        IntPtr Fieldptr = AndroidJNI.GetStaticFieldID(ClassPtr, "SDK_INT", "I");
        int AndroidSendkLevel = AndroidJNI.GetStaticIntField(ClassPtr, Fieldptr);
        return AndroidSendkLevel;
    }

    #endregion

    public static void SetHeroPickerSavedUnit(int gameMode, int unitIndex, string subType, int unitID)
    {
        // A unit the user does not own is stored as INVALID_ID rather than dropped, overwriting
        // any earlier pick for that slot.
        if (BlitzHelper.currentUser.units.ContainsKey(unitID))
        {
            PlayerPrefs.SetInt(string.Format(HeroPickerSavedUnits, gameMode, unitIndex, subType), unitID);
        }
        else
        {
            PlayerPrefs.SetInt(string.Format(HeroPickerSavedUnits, gameMode, unitIndex, subType), INVALID_ID);
        }
    }

    public static int GetHeroPickerSavedUnit(int gameMode, int unitIndex, string subType)
    {
        return PlayerPrefs.GetInt(string.Format(HeroPickerSavedUnits, gameMode, unitIndex, subType), INVALID_ID);
    }   

    public static void DeleteHeroPickerSavedUnit(int gameMode, int unitIndex, string subType)
    {
        PlayerPrefs.DeleteKey(string.Format(HeroPickerSavedUnits, gameMode, unitIndex, subType));
    }

    /// <summary>
    /// Writes the id without the ownership check so tutorial heroes are kept.
    /// </summary>
    public static void SetTutorialHeroesSavedUnit(int gameMode, int unitIndex, string subType, int unitID)
    {      // tutorial characters aren't saved in user characters, meaning that the code in SetHeroPickerSavedUnit isn't hit and marks them as invalid 
        PlayerPrefs.SetInt(string.Format(HeroPickerSavedUnits, gameMode, unitIndex, subType), unitID);      
    }

    public static string GenerateName()
    {
        string finalName = string.Empty;
        int charCount = 0;

        GSNameComponents prefab = GSNameComponents.BySegment(NameSegment.prefix);
        GSNameComponents body = GSNameComponents.BySegment(NameSegment.body);
        GSNameComponents body2 = GSNameComponents.BySegment(NameSegment.body);
        GSNameComponents suffix = GSNameComponents.BySegment(NameSegment.suffix);

        // Range(0, 100) on ints excludes 100, so percent runs from 0.00 to 0.99; a part is added
        // only when percent strictly exceeds its chance property.
        float percent = UnityEngine.Random.Range(0, 100) / 100f;

        if (percent > GSProperties.ByIdAsFloat("PrefixChance")){
            finalName += prefab.id; // append prefix
            charCount += prefab.charCount; // append the length of the prefix
        }
           

        percent = UnityEngine.Random.Range(0, 100) / 100f;

        // Each later part is skipped if it would push the total length above 16 characters.
        if (percent > GSProperties.ByIdAsFloat("BodyChance") && charCount + body.charCount <= 16){
            finalName += body.id; // append body
            charCount += body.charCount; // append the length of the body
        }

        percent = UnityEngine.Random.Range(0, 100) / 100f;

        if (percent > GSProperties.ByIdAsFloat("Body2Chance") && charCount + body2.charCount <= 16){
            finalName += body2.id; // append second body
            charCount += body2.charCount; // append the length of the body
        }

        percent = UnityEngine.Random.Range(0, 100) / 100f;

        if(percent > GSProperties.ByIdAsFloat("SuffixChance") && charCount + suffix.charCount <= 16){
            finalName += suffix.id; // append suffix
            charCount += suffix.charCount; // append the length of the suffix
        }

        // Retries recursively until a name validates; there is no retry limit.
        if(menu_AccountName.validate(finalName))
            return finalName;
        else
            return GenerateName();
}
}
