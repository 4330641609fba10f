// A named formation, as the rail movement settings hand them out.
[System.Serializable]
public class Formation2 : Formation
{
	public string name
	{
		get { return mName; }
		set { mName = value; }
	}

	public void SetPlacementCount(int count)
	{
		size = count;
	}
}
