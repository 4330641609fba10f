using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSEffectType : GSStaticData<GSEffectType>
{
	public enum PrefabPosition
	{
		MidMarker = 0,
		MidMarkerCameraFacing,
		Overhead,
		Transform,
	}

	public EffectType type;
	public string procEffect;
	public StatType statAffected;
	public bool isBeneficial;
	public string displayName;
	public string description;
	// The visual effect on the character in battle, and where it sits on it.
	public string prefab;
	public PrefabPosition prefabPosition;
	// The visual effect on the 2D battle UI.
	public string prefab2d;
	public string iconImage;

	[JsonIgnore]
	public string localizedDisplayName
	{
		get { return LocUtil.Localize(displayName); }
	}

	[JsonIgnore]
	public string localizedDescription
	{
		get { return LocUtil.Localize(description); }
	}

	public static List<GSEffectType> AllByType(EffectType type)
	{
		List<GSEffectType> found = new List<GSEffectType>();
		if (data != null)
		{
			foreach (GSEffectType effectType in data.Values)
			{
				if (effectType.type == type)
				{
					found.Add(effectType);
				}
			}
		}

		return found;
	}
}
