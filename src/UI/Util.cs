namespace UI
{
	/// <summary>
	/// Helpers of the game's menus: screen density, currency icons, store item pictures and player
	/// avatars.
	/// </summary>
	public static class Util
	{
		// Dots per millimetre of the screen, so a drag can be measured in physical distance.
		public static float GetDPMM()
		{
			return UnityEngine.Screen.dpi / 25.4f;
		}

		// The trophy of PvP matches, or the tournament's trophy (the one its trophy rule shows).
		public static string GetPVPTrophyIcon(bool isTournament)
		{
			return isTournament ? "Ico_Trophy02" : "Ico_Trophy";
		}

		public static string GetCurrencyIconPath(int currencyType)
		{
			return DB.ItemDB.CurrencySpritePath((LocalUser.CurrencyEnum) currencyType);
		}

		// A player's avatar is the picture of the hero class they chose; an unknown class falls back
		// to fallbackClassID.
		public static void SetAvatarSprite(SpriteSwapper target, int avatarClassID, int fallbackClassID = 86)
		{
			if (target == null)
			{
				return;
			}
			GSCharacter character = GSCharacter.ByClassID(avatarClassID) ?? GSCharacter.ByClassID(fallbackClassID);
			if (character != null)
			{
				target.SetSprite(character.image, false);
			}
		}

		// The store item's picture: its front image when asked for and it has one, else its image.
		public static void SetShopItemImage(SpriteSwapper target, GSStoreItems storeItem, bool useFrontImage, bool setNativeSize = false)
		{
			if (target == null || storeItem == null)
			{
				return;
			}
			string image = useFrontImage && !string.IsNullOrEmpty(storeItem.frontImage) ? storeItem.frontImage : storeItem.image;
			target.SetSprite(image, setNativeSize);
		}

		public static void SetPlayerAvatarSprite(SpriteSwapper target)
		{
			SetAvatarSprite(target, BlitzHelper.currentUser.Stats.avatarClassID);
		}
	}
}
