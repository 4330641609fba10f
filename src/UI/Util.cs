namespace UI
{
	/// <summary>
	/// Picture helpers of the game's menus: currency icons and player avatars.
	/// </summary>
	public static class Util
	{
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

		public static void SetPlayerAvatarSprite(SpriteSwapper target)
		{
			SetAvatarSprite(target, BlitzHelper.currentUser.Stats.avatarClassID);
		}
	}
}
