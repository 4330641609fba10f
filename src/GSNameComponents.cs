using System.Collections.Generic;

public enum NameSegment
{
	prefix = 0,
	body,
	suffix,
}

// A part of the names the game makes up for players: the id is the text.
[System.Serializable]
public class GSNameComponents : GSStaticData<GSNameComponents>
{
	public NameSegment segment;
	public int charCount;

	// A random part of that kind.
	public static GSNameComponents BySegment(NameSegment segment)
	{
		List<GSNameComponents> parts = new List<GSNameComponents>();
		if (data != null)
		{
			foreach (GSNameComponents part in data.Values)
			{
				if (part.segment == segment)
				{
					parts.Add(part);
				}
			}
		}

		return parts.Count > 0 ? parts[UnityEngine.Random.Range(0, parts.Count)] : null;
	}
}
