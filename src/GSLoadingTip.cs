// The tips shown while the game loads.
[System.Serializable]
public class GSLoadingTip : GSStaticData<GSLoadingTip>
{
	public string tip;

	public static string PickLoadingTip()
	{
		if (data == null || data.Count == 0)
		{
			return string.Empty;
		}

		// Random.Range with ints excludes the upper bound, so pick is always a valid position.
		int pick = UnityEngine.Random.Range(0, data.Count);
		foreach (GSLoadingTip loadingTip in data.Values)
		{
			// Counts down to the picked row, because the values cannot be indexed.
			if (pick-- == 0)
			{
				return LocUtil.Localize(loadingTip.tip);
			}
		}

		return string.Empty;
	}
}
