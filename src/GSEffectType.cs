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
