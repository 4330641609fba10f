using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using UnityEngine.Serialization;

public partial class DevStartManager : MonoBehaviour
{
    public static string DEV_START_SERVER_INDEX = "DevStartServerIndex";
    public static string DEV_START_BUNDLE_SOURCE_INDEX = "DevStartBundleSourceIndex";

    public class servListObj
    {
        public servListObj()
        {
        }
    }

    public void langaugeChanged(string newLanguage)
    {
        Settings.language = newLanguage;
        if (selectedLanguageText != null)
        {
            selectedLanguageText.text = "Selected Language: " + newLanguage;
        }
    }

    public void ButtonForceQuality(int quality)
    {
        GSQuality.s_ForcedQuality = quality - 1;
    }

    public void ButtonFrameRateCounter()
    {
        if (FindObjectOfType<DMDebugFPSCounter>() == null)
        {
            GameObject go = new GameObject("FPSCounter");
            go.AddComponent<DMDebugFPSCounter>();
        }
    }
    IEnumerator Start()
    {
        ELog.initAndSetAutoInit("http://tools.studio.example/phpTools/elog_log.php", true, true);
        ELog.startTimer("devstart");

        Profiler.maxNumberOfSamplesPerFrame = 8388608;
        Input.multiTouchEnabled = false;

        // Set defaults for new user creation
        newUserToggle.isOn = false;
        doIntroToggle.isOn = (1 == PlayerPrefs.GetInt("devStart_doIntro", 1));
        useSocialLinker.isOn = (1 == PlayerPrefs.GetInt("devStart_useSocial", 1));

        // Set the game mode.
        BlitzPlayerPrefs.GameMode predefinedGameMode = BlitzPlayerPrefs.GameMode.Stable;
        string predefinedPlatformName = "android";

        #if UNITY_IOS
        predefinedPlatformName = "ios";
        #elif UNITY_ANDROID
        predefinedPlatformName = "android";
        #elif UNITY_WEBGL
        predefinedPlatformName = "webgl";
        #elif UNITY_WINDOWS
        predefinedPlatformName = "win";
        #elif UNITY_WSA
        predefinedPlatformName = "wsa";
        #elif UNITY_OSX
        predefinedPlatformName = "mac";
        #endif

        BlitzPlayerPrefs.setupGameMode(predefinedGameMode);
        selectedEnvironment.text = "Platform: " + predefinedGameMode.ToString() + " " + predefinedPlatformName;

        serverSelector.ClearOptions();
        List<Dropdown.OptionData> serverOptionsList = new List<Dropdown.OptionData>();
        serverOptionsList.Add(new Dropdown.OptionData("Automatic"));
        serverOptionsList.Add(new Dropdown.OptionData("Dev"));
        serverOptionsList.Add(new Dropdown.OptionData("Stable 1"));
        serverOptionsList.Add(new Dropdown.OptionData("Stable 2"));
        serverOptionsList.Add(new Dropdown.OptionData("Internal 1"));
        serverOptionsList.Add(new Dropdown.OptionData("Internal 2"));
        serverOptionsList.Add(new Dropdown.OptionData("Live 1 (Cheetah)"));
        serverOptionsList.Add(new Dropdown.OptionData("Live 2 (Cheetah)"));
        serverOptionsList.Add(new Dropdown.OptionData("Dev-event"));
        serverOptionsList.Add(new Dropdown.OptionData("Stable1-event"));
        serverOptionsList.Add(new Dropdown.OptionData("Stable2-event"));
        serverSelector.AddOptions(serverOptionsList);
        serverSelector.value = PlayerPrefs.GetInt(DEV_START_SERVER_INDEX, 0);

        serverSelector.onValueChanged.AddListener(OnServerSelected);

        bundleSelector.ClearOptions();
        List<Dropdown.OptionData> bundleOptionsList = new List<Dropdown.OptionData>();
        bundleOptionsList.Add(new Dropdown.OptionData("Latest"));
        if (!Application.isEditor)
        {
            bundleOptionsList.Add(new Dropdown.OptionData("Versioned"));
        }
        bundleSelector.AddOptions(bundleOptionsList);
        bundleSelector.value = PlayerPrefs.GetInt(DEV_START_BUNDLE_SOURCE_INDEX, Application.isEditor ? 0 : 1);

        bundleSelector.onValueChanged.AddListener(OnBundleSelected);

        // Load user id from cache
        if (BlitzPlayerPrefs.HasKey("userID"))
        {
            userIDInputField.text = BlitzPlayerPrefs.GetInt("userID").ToString();
        }

        // Add validate callback to only accept integers as input
        userIDInputField.onValidateInput += delegate (string input, int charIndex, char addedChar) {
            return "0123456789".Contains(addedChar) ? addedChar : '\0';
        };

        userIDInputField.onValueChanged.AddListener(delegate (string value) {
            if (value == null || value.Length == 0)
            {
                BlitzPlayerPrefs.DeleteKey("userID");
                return;
            }

            int userID = Convert.ToInt32(value);
            if (userID < 0)
            {
                // Invalid input
                return;
            }

            newUserToggle.isOn = false;

            BlitzPlayerPrefs.SetInt("userID", userID);
        });

        // Load private password from cache
        if (BlitzPlayerPrefs.HasKey("userPass"))
        {
            passwordInputField.text = BlitzPlayerPrefs.GetString("userPass");
        }

        // Add validate callback to only accept hex as input
        passwordInputField.onValidateInput += delegate (string input, int charIndex, char addedChar) {
            return "0123456789abcdef".Contains(addedChar) ? addedChar : '\0';
        };

        passwordInputField.onValueChanged.AddListener(delegate (string value) {
            if (value == null || value.Length == 0)
            {
                BlitzPlayerPrefs.DeleteKey("userPass");
                return;
            }

            // Store a ref to the raw string so it's not trimmed by UnityGUI's text constraints.
            string userPass = value;

            newUserToggle.isOn = false;

            BlitzPlayerPrefs.SetString("userPass", userPass);
        });

        // Backup values when creating a new user
        newUserToggle.onValueChanged.AddListener(delegate (bool on) {
            if (on)
            {
                BlitzPlayerPrefs.SetString("userIDBackup", userIDInputField.text);
                userIDInputField.text = null;

                BlitzPlayerPrefs.SetString("userPassBackup", passwordInputField.text);
                passwordInputField.text = null;
            } else
            {
                if (BlitzPlayerPrefs.HasKey("userID"))
                {
                    userIDInputField.text = BlitzPlayerPrefs.GetInt("userID").ToString();
                } else if (BlitzPlayerPrefs.HasKey("userIDBackup"))
                {
                    userIDInputField.text = BlitzPlayerPrefs.GetString("userIDBackup");
                }

                if (BlitzPlayerPrefs.HasKey("userPass"))
                {
                    passwordInputField.text = BlitzPlayerPrefs.GetString("userPass");
                }
                else if (BlitzPlayerPrefs.HasKey("userPassBackup"))
                {
                    passwordInputField.text = BlitzPlayerPrefs.GetString("userPassBackup");
                }
            }
        });

        ELog.endTimer("devstart");
        yield return null;
    }

    private void OnServerSelected(int serverIndex)
    {
        PlayerPrefs.SetInt(DEV_START_SERVER_INDEX, serverIndex);
    }

    private void OnBundleSelected(int bundleIndex)
    {
        PlayerPrefs.SetInt(DEV_START_BUNDLE_SOURCE_INDEX, bundleIndex);
    }

    public void AndroidTestScene()
    {
        SceneManager.LoadScene("Example");
    }

    public void startGame()
    {
        if (newUserToggle.isOn)
            PlayerPrefs.DeleteAll();

        if (!useSocialLinker.isOn)
        {
            DevCheats.ignoreSocialLinks = true;
        }

        PlayerPrefs.SetInt(DEV_START_SERVER_INDEX, serverSelector.value);
        PlayerPrefs.SetInt("devStart_newUser", newUserToggle.isOn ? 1 : 0);
        if (forceTutorialOptions.isOn)
        {
            PlayerPrefs.SetInt("devStart_forceTutOptionsOn", 1);
        } else
        {
            PlayerPrefs.SetInt("devStart_forceTutOptionsOn", 0);
        }
        
        PlayerPrefs.SetInt("devStart_doIntro", doIntroToggle.isOn ? 1 : 0);
        PlayerPrefs.SetInt("devStart_useSocial", useSocialLinker.isOn ? 1 : 0);

        LoadingManager lm = FindObjectOfType<LoadingManager>();
        if(lm == null)
        {
            GameObject go = Instantiate<GameObject>(loadingManager);
            DontDestroyOnLoad(go);
        }

        Singleton<LoadingManager>.Instance.ShowBigLoad(
            delegate
            {
                SceneManager.LoadScene("StartScene");
                FacebookManager.ToggleRecoveryButton(true);
            }
        );
    }

    public void testBattlePressed()
    {
        Settings.loadCustomSettingsScene = true;
        SceneManager.LoadScene("StartScene");
    }

    public void BattleTesterButton()
    {
        LoadingManager lm = FindObjectOfType<LoadingManager>();
        if (lm == null)
        {
            GameObject go = Instantiate<GameObject>(loadingManager);
            DontDestroyOnLoad(go);
        }

        Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f,
            delegate
            {
                SceneManager.LoadScene("BattleTester");
            }
        );
    }

    public void NukeCache()
    {
        Caching.ClearCache();
    }
}
