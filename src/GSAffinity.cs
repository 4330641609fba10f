/// <summary>
/// An empty static data type that only fills in GSStaticData.
/// </summary>
[System.Serializable]
public class GSAffinity : GSStaticData<GSAffinity>
{
	


}
