/// <summary>
/// Static data row tying a dice event item to an experience multiplier.
/// </summary>
[System.Serializable]
public class GSDiceEventItem : GSStaticData<GSDiceEventItem>
{
	public int itemID;
	public float xpMultiplier;
}
