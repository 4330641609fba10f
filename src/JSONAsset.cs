/// <summary>
/// A JSON file the JSONManager has fetched: its text, the version it was fetched at, and whether
/// it came in.
/// </summary>
public class JSONAsset
{
	public string json;
	public int version;
	public bool downloaded;
}
