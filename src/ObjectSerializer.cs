using Newtonsoft.Json;
using UnityEngine;

// Reads a DB data file (a JSON text asset) into its objects.
public class ObjectSerializer<T>
{
	public T GetSerializedObjectFromTextAsset(TextAsset textAsset)
	{
		if (textAsset == null)
		{
			return default(T);
		}

		return JsonConvert.DeserializeObject<T>(textAsset.text);
	}
}
