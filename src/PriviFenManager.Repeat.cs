/*
 * Keeps the singleton alive across scene loads and, on Start, sets up the PriviFen SDK and CMP
 * login utilities.
 */
using UnityEngine;

public class PriviFenManager : Singleton<PriviFenManager>
{
    public PriviFenManager()
    {
    }

    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(this);
        initSDK();
    }

    public void initSDK()
    {
        PriviFenSDKUtils.Initialize();
        PriviFenSDKUtils.Instance.SetUnityInit(true);
        CMPLoginUtils.Initialize();
    }
}
