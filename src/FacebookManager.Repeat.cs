using UnityEngine;
using Facebook.Unity;

public partial class FacebookManager : MonoBehaviour
{
    static string s_PLAYERPREFS_SHOULD_USE_RECOVERY_BUTTON = "SHOULD_USE_RECOVERY_BUTTON";

	void Awake()
	{
		// The manager survives scene loads, so Awake runs once per app session; a duplicate
		// instance would reach the else branch.
		DontDestroyOnLoad(gameObject);

		// A second instance or reload finds the SDK already initialized and only logs activation;
		// the recovery button is then shown only when the stored flag is positive.
		if (!FB.IsInitialized) {
			FB.Init(InitCallback, OnHideUnity);
			BELNERENShareUtils.Initialize();
			InstantiateSocialRecoverObject();
		} else {
			FB.ActivateApp();

			int shouldShowRecoveryButton = BlitzPlayerPrefs.GetInt (s_PLAYERPREFS_SHOULD_USE_RECOVERY_BUTTON, -1);

			//This is a case where the user logged out - so we can show the recovery button for them again
			if (shouldShowRecoveryButton > 0) {
				BELNERENShareUtils.Initialize ();
				InstantiateSocialRecoverObject ();
			}
		}

		//Reset the player pref, so we don't use this again unless the user has logged in and logged out
		BlitzPlayerPrefs.SetInt (s_PLAYERPREFS_SHOULD_USE_RECOVERY_BUTTON, -1);
    }

    void InstantiateSocialRecoverObject()
    {
		// Without a prefab no recovery object exists and ToggleRecoveryButton does nothing.
		if (SocialRecoveryPrefab != null) {
			SocialRecoveryObject = Instantiate (SocialRecoveryPrefab) as GameObject;
			DontDestroyOnLoad(SocialRecoveryObject);
			// The object starts hidden; something else must enable it.
			ToggleRecoveryButton (false);
		}
    }

	private void InitCallback ()
	{
		if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp ();
			Debug.Log ("Facebook SDK Initialized");
		} else {
			Debug.Log ("Failed to Initialize the Facebook SDK");
		}
	}

	private void OnHideUnity (bool isGameShown)
	{
		if (!isGameShown) {
		}
	}

	public static void ToggleRecoveryButton (bool enabled)
	{
		if (SocialRecoveryObject != null) {
			SocialRecoveryObject.SetActive (enabled);
		}
	}
}
