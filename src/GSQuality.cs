using UnityEngine;

// The graphics quality level for each device model.
[System.Serializable]
public class GSQuality : GSStaticData<GSQuality>
{
	private const string DEFAULT_ID = "default";

	// A quality level chosen by hand (developer start); -1 while none is.
	public static int s_ForcedQuality = -1;

	public int quality;

	public static int GetDeviceQuality(out string deviceInfo)
	{
		deviceInfo = SystemInfo.deviceModel;
		if (s_ForcedQuality >= 0)
		{
			return s_ForcedQuality;
		}

		if (IDExists(deviceInfo))
		{
			return ByID(deviceInfo).quality;
		}

		return IDExists(DEFAULT_ID) ? ByID(DEFAULT_ID).quality : 0;
	}
}
