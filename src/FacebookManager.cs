/*
 * Sets up the Facebook SDK when the object wakes and keeps the object alive across scene loads. On
 * first initialization it always creates the social recovery object; if the SDK was already
 * initialized it does so only when the stored recovery flag is positive. The flag is reset to -1
 * at the end of every Awake, so a positive value stored elsewhere counts for the next Awake only.
 * ToggleRecoveryButton shows or hides the created object.
 */
using UnityEngine;

using Facebook.Unity;

public partial class FacebookManager : MonoBehaviour 
{
    public static readonly string s_PLAYERPREFS_SHOULD_USE_RECOVERY_BUTTON = "SHOULD_USE_RECOVERY_BUTTON";
    public GameObject SocialRecoveryPrefab;

    private static GameObject SocialRecoveryObject;
    
    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
            CMPShareUtils.Initialize();
            InstantiateSocialRecoverObject();
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
            int state = BlitzPlayerPrefs.GetInt(FacebookManager.s_PLAYERPREFS_SHOULD_USE_RECOVERY_BUTTON, -1);
            if (state > 0)
            {
                CMPShareUtils.Initialize();
                InstantiateSocialRecoverObject();
            }
        }
        BlitzPlayerPrefs.SetInt(FacebookManager.s_PLAYERPREFS_SHOULD_USE_RECOVERY_BUTTON, -1);
    }

    void InstantiateSocialRecoverObject()
    {
        if (SocialRecoveryPrefab != null)
        {
            SocialRecoveryObject = Instantiate(SocialRecoveryPrefab);
            DontDestroyOnLoad(SocialRecoveryObject);
            // The recovery object starts hidden until ToggleRecoveryButton(true) is called.
            ToggleRecoveryButton(false);
        }
    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            Debug.Log("Facebook SDK Initialized");
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    public static void ToggleRecoveryButton(bool enabled)
    {
        // Does nothing if no recovery object was created, for example when the prefab is unset.
        if(SocialRecoveryObject != null)
            SocialRecoveryObject.SetActive(enabled);
    }
}
