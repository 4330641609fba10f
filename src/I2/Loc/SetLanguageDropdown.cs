/*
 * Fills a UI dropdown with every language the localization manager reports and changes the current
 * language when the selection changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu ("I2/Localization/SetLanguage Dropdown")]
	public class SetLanguageDropdown : MonoBehaviour
	{
		void OnEnable ()
		{
			var dropdown = GetComponent<Dropdown> ();
			if (dropdown == null)
				return;
			
			string CurrentLanguage = LocalizationManager.CurrentLanguage;
			if (LocalizationManager.Sources.Count == 0)
				LocalizationManager.UpdateSources ();
			
			var AllLanguages = LocalizationManager.GetAllLanguages ();
			dropdown.ClearOptions ();
			dropdown.AddOptions (AllLanguages);
			dropdown.value = AllLanguages.IndexOf (CurrentLanguage);
			// Removing before adding keeps repeated enables from registering the handler twice.
			dropdown.onValueChanged.RemoveListener (OnValueChanged);
			dropdown.onValueChanged.AddListener (OnValueChanged);
		}
		
		void OnValueChanged (int index)
		{
			var dropdown = GetComponent<Dropdown> ();
			// A negative index, as when the current language was not in the list, falls back to
			// the first option.
			if (index < 0) {
				index = 0;
				dropdown.value = index;
			}
			
			LocalizationManager.CurrentLanguage = dropdown.options [index].text;
		}
	}
}
