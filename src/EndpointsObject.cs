/// <summary>
/// Plain holder of service locations and the update and maintenance flags.
/// </summary>
public class EndpointsObject
{
	public string gameServer;
	public string assetBundleLocation;
	public string jsonLocation;
	public string analyticsServer;
	public string enviroment;
	public string downloadUrl;
	public bool updateRequired;
	public bool maintenance_mode;
}
