/// <summary>
/// A static data row that holds one analytics key string.
/// </summary>
[System.Serializable]
public class GSAnalyticItems : GSStaticData<GSAnalyticItems>
{
	public				string				analyticKey				= null;


}
