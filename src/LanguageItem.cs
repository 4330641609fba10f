/*
 * A language list entry that highlights itself when its language is the current one.
 * currentLanguageSelected tracks the highlighted entry, so a click moves the highlight from the
 * previous entry to this one.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class LanguageItem : MonoBehaviour
{
	public void Initialize(int id)
	{
		// When the current language is empty, nothing is set, including ID.
		if (LocalizationManager.CurrentLanguage != Core.Str.EMPTY)
		{
			// id must be a valid index into the language list returned by GetAllLanguages(true).
			if (LocalizationManager.GetAllLanguages(true)[id] == LocalizationManager.CurrentLanguage)
			{
				ID = id;
				SetHighlight(true);
				currentLanguageSelected = this;
			}
			else
			{
				ID = id;
				SetHighlight(false);
			}
		}
	}

	private void SetHighlight(bool enable)
	{
		highlight.enabled = enable;
	}

	public void Click()
	{
		if (currentLanguageSelected != null)
		{
			currentLanguageSelected.SetHighlight(false);
		}
		currentLanguageSelected = this;
		currentLanguageSelected.SetHighlight(true);
	}
}
