using System.Globalization;

// Tuning values of the game by name, each a row with its value as text.
[System.Serializable]
public class GSProperties : GSStaticData<GSProperties>
{
	public string value;

	public static string ByIdAsString(string id)
	{
		GSProperties property = ByID(id);
		return property != null ? property.value : string.Empty;
	}

	public static int ByIdAsInt(string id)
	{
		int result = 0;
		int.TryParse(ByIdAsString(id), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
		return result;
	}

	public static float ByIdAsFloat(string id)
	{
		float result = 0f;
		float.TryParse(ByIdAsString(id), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		return result;
	}
}
