using UnityEngine;
using I2.Loc;
using Core;

namespace I2.Loc
{ 
	public class CallbackNotification : MonoBehaviour {

		public void OnModifyLocalization()
		{
			// A null or empty translation is left as it is.
			if (string.IsNullOrEmpty (Localize.MainTranslation))
				return;

			// Get the translated red color and replace the tag in the original translation
            string redColor = LocalizationManager.GetTranslation("Color/Red");
			Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", redColor);	
		}
	}
}
