/*
 * Static data of a pet, with a localized name and rarity and a rarity colour, all derived from its
 * rarity name and name term.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class GSPet : GSStaticData<GSPet>
{
	public int itemID;
	public string name;
	public string rarity;
	public string race;
	public string rarityIcon;
	public string skillID;
	public string image;
	public string prefab;
	public float prefabYOffset;

	[JsonIgnore]
	public string localizedName
	{
		get { return LocUtil.Localize(name); }
	}

	[JsonIgnore]
	public string localizedRarity
	{
		get
		{
			string suffix = null;
			// The rarity name becomes a number, then a localization suffix. A number without a
			// suffix gives an empty string.
			return GSCharacter.localizeRarityIDSuffix.TryGetValue(GSCharacter.rarityNumberForName(rarity), out suffix) ? LocUtil.LocalizeEnum(suffix) : string.Empty;
		}
	}

	[JsonIgnore]
	public Color rarityColor
	{
		get { return ColorConstants.RarityColor(GSCharacter.rarityNumberForName(rarity)); }
	}

	public static GSPet ByItemID(int itemID)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSPet pet in data.Values)
		{
			// The first pet with this item ID wins, and the result is null if there is none.
			if (pet.itemID == itemID)
			{
				return pet;
			}
		}

		return null;
	}
}
