// Stand-in for the Sdkds platform SDK's Unity component (SdkdsUtils). No platform is there: it only
// keeps what the game tells it.
using UnityEngine;

public class SdkdsUtils : MonoBehaviour
{
    public static SdkdsUtils Instance { get; private set; }

    public bool UnityInit { get; private set; }

    public static void Initialize()
    {
        if (Instance != null) return;
        GameObject go = new GameObject(nameof(SdkdsUtils));
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<SdkdsUtils>();
    }

    public void SetUnityInit(bool value)
    {
        UnityInit = value;
    }
}
