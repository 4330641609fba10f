// Stand-in for the PriviFen platform SDK's Unity component (PriviFenSDKUtils). No platform is there:
// it only keeps what the game tells it.
using UnityEngine;

public class PriviFenSDKUtils : MonoBehaviour
{
    public static PriviFenSDKUtils Instance { get; private set; }

    public bool UnityInit { get; private set; }

    public static void Initialize()
    {
        if (Instance != null) return;
        GameObject go = new GameObject(nameof(PriviFenSDKUtils));
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<PriviFenSDKUtils>();
    }

    public void SetUnityInit(bool value)
    {
        UnityInit = value;
    }

    public void OnApplicationQuit()
    {
    }
}
