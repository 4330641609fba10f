/*
 * Switches the localization manager to the language in _Language when clicked, ignoring names the
 * manager lacks.
 */
using UnityEngine;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Button")]
	public partial class SetLanguage : MonoBehaviour 
	{
		public string _Language;

		void OnClick( )
		{
			ApplyLanguage();
		}

		public void ApplyLanguage()
		{
			if (LocalizationManager.HasLanguage(_Language))
				LocalizationManager.CurrentLanguage = _Language;
		}
	}
}
