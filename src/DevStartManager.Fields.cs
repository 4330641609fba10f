using UnityEngine;
using UnityEngine.UI;

// The dev start screen's controls: server and bundle source, the user id and password to sign in
// with, the new user, social, intro and forced tutorial switches, the language and platform texts,
// and the loading manager prefab made on start.
public partial class DevStartManager
{
    public Dropdown serverSelector;
    public Dropdown bundleSelector;
    public InputField userIDInputField;
    public InputField passwordInputField;
    public Toggle newUserToggle;
    public Toggle useSocialLinker;
    public Toggle doIntroToggle;
    public Toggle forceTutorialOptions;
    public Text selectedLanguageText;
    public Text selectedEnvironment;
    public GameObject loadingManager;
}
