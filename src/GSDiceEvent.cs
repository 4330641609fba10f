using System.Collections.Generic;
using Newtonsoft.Json;

// An event whose dice items multiply the xp of a battle.
[System.Serializable]
public class GSDiceEvent : GSEvent<GSDiceEvent>
{
	public List<string> itemIDs = new List<string>();

	[JsonIgnore]
	public List<GSDiceEventItem> items
	{
		get
		{
			List<GSDiceEventItem> found = new List<GSDiceEventItem>();
			foreach (string itemID in itemIDs)
			{
				if (GSDiceEventItem.IDExists(itemID))
				{
					found.Add(GSDiceEventItem.ByID(itemID));
				}
			}

			return found;
		}
	}
}
