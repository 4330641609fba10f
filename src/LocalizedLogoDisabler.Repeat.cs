/*
 * At startup, hides the localized text object when the current language name contains "english" in
 * any case, and shows it otherwise.
 */
using UnityEngine;

public partial class LocalizedLogoDisabler : MonoBehaviour {
    void Start() {
        string lang = I2.Loc.LocalizationManager.CurrentLanguage;

        if(lang.ToLower().Contains("english"))
            m_LocalizedText.gameObject.SetActive(false);
        else
            m_LocalizedText.gameObject.SetActive(true);
    }
}
