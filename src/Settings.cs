// Where this session's server, asset bundles and json live, set from the endpoints answer at start.
public static class Settings
{
	public static string serverAddress = string.Empty;
	public static string assetBundleAddress = string.Empty;
	public static string jsonAddress = string.Empty;
	public static string enviroment = string.Empty;
	public static string language = string.Empty;
	public static bool loadCustomSettingsScene;
}
