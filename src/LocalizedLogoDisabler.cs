/*
 * On Start, hides m_LocalizedText's object when Core.Str.Contains finds "english" in the
 * lowercased current I2 language, otherwise shows it.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedLogoDisabler : MonoBehaviour {
	public Text m_LocalizedText;

    // Use this for initialization
    void Start () {
		string lang = LocalizationManager.CurrentLanguage;
		if (Core.Str.Contains(lang.ToLower(), "english"))
		{
			m_LocalizedText.gameObject.SetActive(false);
		}
		else
		{
			m_LocalizedText.gameObject.SetActive(true);
		}
    }
}
