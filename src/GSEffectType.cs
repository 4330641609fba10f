using System.Collections.Generic;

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
	// The effect kind's icon, whether it helps its target, and its name and description terms.
	public string iconImage;
	public bool isBeneficial;
	public string displayName;
	public string description;

	[Newtonsoft.Json.JsonIgnore]
	public string localizedDisplayName
	{
		get { return LocUtil.Localize(displayName); }
	}

	[Newtonsoft.Json.JsonIgnore]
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
