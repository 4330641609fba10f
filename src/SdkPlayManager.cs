/// <summary>
/// Survives scene loads and sets up the SDK utilities when Start runs.
/// </summary>
public class SdkPlayManager : Singleton<SdkPlayManager>
{
	private void Start()
	{
		UnityEngine.Object.DontDestroyOnLoad(this);
		initSDK();
	}

	public void initSDK()
	{
		SdkdsUtils.Initialize();
		SdkdsUtils.Instance.SetUnityInit(true);
	}
}
