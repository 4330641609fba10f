/*
 * On Start, keeps the object across scene loads, then initializes both SDK helpers in order.
 */
using UnityEngine ;

public class PriviFenManager : Singleton<PriviFenManager>
{
	void Start()
	{
        Object.DontDestroyOnLoad(this) ;

		initSDK() ;
	}

	public void initSDK()
	{
        PriviFenSDKUtils.Initialize();
        PriviFenSDKUtils.Instance.SetUnityInit(true);
        CMPLoginUtils.Initialize();
	}
}
