using UnityEngine;

// The build's environment settings asset (Resources "env_settings", else "env_settings_default"):
// which endpoints file EndpointManager downloads.
public class GameEnvironmentSettings : ScriptableObject
{
    // The build number; not 0 puts the endpoints file in the "v<buildNum>/" folder.
    public int buildNum;

    // The version shown in the debug box (BlitzHelper.internalVersion).
    public int internalGameVersion;

    // The endpoints' subfolder (e.g. "qa"); empty for none.
    public string endpoint_type;
}
