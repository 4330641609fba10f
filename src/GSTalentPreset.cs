using System.Collections.Generic;
using Newtonsoft.Json;

// A node of an affinity's talent tree: the talent at a row and column, and what a level of it
// costs.
[System.Serializable]
public class GSTalentPreset : GSStaticData<GSTalentPreset>
{
	[JsonProperty("affinity")]
	public string m_Affinity;

	[JsonProperty("row")]
	public int m_Row;

	[JsonProperty("column")]
	public int m_Column;

	[JsonProperty("talentGroupID")]
	public string m_TalentGroupID;

	[JsonProperty("requiredUnlockLevel")]
	public int m_RequiredUnlockLevel;

	[JsonProperty("cost")]
	public int m_Cost;

	[JsonProperty("goldenRuneCost")]
	public int m_GoldenRuneCost;

	private static Dictionary<string, TalentTree> s_Trees = new Dictionary<string, TalentTree>();

	// Null when the affinity has no talents.
	public static TalentTree GetTalentTree(string affinity)
	{
		TalentTree tree = null;
		if (affinity == null || s_Trees.TryGetValue(affinity, out tree))
		{
			return tree;
		}

		List<GSTalentPreset> nodes = new List<GSTalentPreset>();
		if (data != null)
		{
			foreach (GSTalentPreset preset in data.Values)
			{
				if (preset.m_Affinity == affinity)
				{
					nodes.Add(preset);
				}
			}
		}

		tree = nodes.Count > 0 ? new TalentTree(nodes) : null;
		s_Trees[affinity] = tree;
		return tree;
	}

	protected override void OnClearStaticCache()
	{
		s_Trees.Clear();
	}
}
