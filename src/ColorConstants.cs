/*
 * Fixed UI colours as static readonly Color values and hex strings for rich text, with lookups
 * that turn a rarity number or an affinity into a colour. The lookups build colours either from
 * hex strings through UnityExtensions.ColorConstants.FromHex or from RGB components. They fall
 * back to white for any value they do not map. Nothing here keeps state: the fields are set once
 * when the type initializes.
 */
using UnityEngine;

/// <summary>
/// The colours of the game's UI by use: rarity and affinity colours, button, text, PvP, VIP and
/// XP bar colours, and the hex forms used in rich text. The rarity colours are those the rarity
/// tooltips write; the others follow their names.
/// </summary>
public static class ColorConstants
{
	/// <summary>
	/// The three-argument Color constructor takes red, green and blue from 0 to 1 and sets alpha to
	/// 1, so every colour here is opaque.
	/// </summary>
	public static readonly Color optionsBlue = new Color(0.40f, 0.65f, 1.00f);
	public static readonly Color optionsGrey = new Color(0.50f, 0.50f, 0.50f);
	public static readonly Color outOfResources = new Color(1.00f, 0.30f, 0.30f);
	public static readonly Color invalidRed = new Color(0.94f, 0.25f, 0.25f);
	public static readonly Color skillNameYellow = new Color(1.00f, 0.84f, 0.28f);
	public static readonly Color rankTeal = new Color(0.20f, 0.80f, 0.75f);

	public static readonly Color buttonBlue = new Color(0.25f, 0.55f, 0.95f);
	public static readonly Color buttonGreen = new Color(0.30f, 0.80f, 0.35f);
	public static readonly Color buttonRed = new Color(0.90f, 0.25f, 0.25f);
	public static readonly Color buttonYellow = new Color(1.00f, 0.80f, 0.20f);
	public static readonly Color buttonGrey = new Color(0.55f, 0.55f, 0.55f);

	public static readonly Color textTeal = new Color(0.30f, 0.85f, 0.80f);
	public static readonly Color textGrey = new Color(0.60f, 0.60f, 0.60f);
	public static readonly Color textRed = new Color(0.95f, 0.30f, 0.30f);

	public static readonly Color pvpTextGreen = new Color(0.40f, 0.90f, 0.40f);
	public static readonly Color pvpTextRed = new Color(0.95f, 0.35f, 0.35f);
	public static readonly Color pvpVictoryGreen = new Color(0.35f, 0.90f, 0.35f);
	public static readonly Color pvpDefeatRed = new Color(0.90f, 0.25f, 0.25f);

	public static readonly Color VipTurquoise = new Color(0.25f, 0.85f, 0.80f);
	public static readonly Color VipBenefitBlue = new Color(0.45f, 0.70f, 1.00f);
	public static readonly Color VipBattleSpeedYellowText = new Color(1.00f, 0.85f, 0.30f);

	public static readonly Color storeLightBlue = new Color(0.70f, 0.85f, 1.00f);
	public static readonly Color potionQtyBlue = new Color(0.40f, 0.70f, 1.00f);
	public static readonly Color bannerRed = new Color(0.80f, 0.15f, 0.15f);
	public static readonly Color bossDarkened = new Color(0.30f, 0.30f, 0.30f);
	public static readonly Color XPEventYellow = new Color(1.00f, 0.85f, 0.25f);

	public static readonly Color xpBarReward = new Color(0.35f, 0.75f, 1.00f);
	public static readonly Color xpBarRewardFull = new Color(1.00f, 0.85f, 0.30f);
	public static readonly Color xpBarRewardGain = new Color(0.55f, 1.00f, 0.55f);

	public static readonly Color difficultyEasy = new Color(0.35f, 0.85f, 0.35f);
	public static readonly Color difficultyHard = new Color(0.95f, 0.45f, 0.15f);
	public static readonly Color difficultyDoom = new Color(0.60f, 0.20f, 0.80f);

	public static readonly Color androidNotificationColor = new Color(0.40f, 0.65f, 1.00f);

	/// <summary>
	/// Rich text takes these as strings, not Color values; the shield string is the same one
	/// RarityColor uses for rarity 2.
	/// </summary>
	public const string positiveStatTextGreenHex = "#5DFF5D";
	public const string negativeStatTextRedHex = "#FF4D4D";
	public const string shieldStatTextBlueHex = "#66A7FF";

	/// <summary>
	/// Forwards to UnityExtensions.ColorConstants.FromHex, so a malformed string gets whatever
	/// handling that method gives it.
	/// </summary>
	public static Color FromHex(string hex)
	{
		return UnityExtensions.ColorConstants.FromHex(hex);
	}

	// Rarity 1 is common; 2 to 5 take the colours of the rarity tooltips (rare, very rare, epic,
	// legendary); anything higher shows as legendary.
	public static Color RarityColor(int rarity)
	{
		// Values below 2 and above 4 all reach the default branch, which splits them at 5: rarity
		// 7 gives the rarity 5 colour, while 1, 0 and negatives give white.
		switch (rarity)
		{
			case 2:
				return FromHex("#66A7FF");
			case 3:
				return FromHex("#FFD748");
			case 4:
				return FromHex("#A859FF");
			default:
				return rarity >= 5 ? FromHex("#EF4040") : Color.white;
		}
	}

	/// <summary>
	/// A member of DB.ClassDB.Affinity with no case here shows as white.
	/// </summary>
	public static Color GetAffinityColor(DB.ClassDB.Affinity affinity)
	{
		switch (affinity)
		{
			case DB.ClassDB.Affinity.Dark:
				return new Color(0.60f, 0.30f, 0.85f);
			case DB.ClassDB.Affinity.Elemental:
				return new Color(0.95f, 0.40f, 0.20f);
			case DB.ClassDB.Affinity.Gaea:
				return new Color(0.35f, 0.80f, 0.30f);
			case DB.ClassDB.Affinity.Mirror:
				return new Color(0.45f, 0.75f, 1.00f);
			case DB.ClassDB.Affinity.Wyld:
				return new Color(1.00f, 0.80f, 0.25f);
			default:
				return Color.white;
		}
	}

	// An affinity by name ("Dark", "Gaea" ...); an unknown name gives white.
	public static Color GetAffinityColor(string affinity)
	{
		DB.ClassDB.Affinity value;
		// The parse ignores case, so "gaea" matches; a null or unmatched name makes TryParse fail
		// and gives white, and a numeric string parses as that underlying value, which the switch
		// then maps or leaves white.
		return System.Enum.TryParse(affinity, true, out value) ? GetAffinityColor(value) : Color.white;
	}

	/// <summary>
	/// Gems share the affinity colours as they stand, so changing GetAffinityColor changes gem
	/// colours too.
	/// </summary>
	public static Color GetAffinityColorForGems(DB.ClassDB.Affinity affinity)
	{
		return GetAffinityColor(affinity);
	}
}
