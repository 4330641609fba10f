// Stand-in for the CMP platform SDK's Unity components: CMPLoginUtils (WeChat sign-in), CMPShareUtils
// (sharing) and CMPGDPRUtils (consent). WeChat is not installed and nobody is signed in: a log-in or
// user-info request fails; no consent dialog is ever shown, and no country enforces one here.
using System;
using UnityEngine;

public class CMPLoginUtils : MonoBehaviour
{
    public static CMPLoginUtils Instance { get; private set; }

    public static event Action<string> OnLoginSuccess;
    public static event Action<string> OnLoginFail;
    public static event Action<string> OnGetUserInfoSuccess;
    public static event Action<string> OnGetUserInfoFail;
    public static event Action<string> OnGetMyFriendsSuccess;
    public static event Action<string> OnGetMyFriendsFail;

    public static void Initialize()
    {
        if (Instance == null) Instance = CMPSdk.Create<CMPLoginUtils>();
    }

    public bool HasLogin(int platform)
    {
        return false;
    }

    public void Login(int platform)
    {
        OnLoginFail?.Invoke(CMPSdk.NotAvailable);
    }

    public void Logout(int platform)
    {
    }

    public void GetUserInfo(int platform)
    {
        OnGetUserInfoFail?.Invoke(CMPSdk.NotAvailable);
    }

    public void GetMyFriends(int platform)
    {
        OnGetMyFriendsFail?.Invoke(CMPSdk.NotAvailable);
    }

    public string GetToken(int platform)
    {
        return string.Empty;
    }
}

public class CMPShareUtils : MonoBehaviour
{
    public static CMPShareUtils Instance { get; private set; }

    public static void Initialize()
    {
        if (Instance == null) Instance = CMPSdk.Create<CMPShareUtils>();
    }

    public bool IsWechatInstalled()
    {
        return false;
    }
}

public class CMPGDPRUtils : MonoBehaviour
{
    public static CMPGDPRUtils Instance { get; private set; }

    public static void Initialize()
    {
        if (Instance == null) Instance = CMPSdk.Create<CMPGDPRUtils>();
    }

    public bool checkIsGDPREnforcedCountry()
    {
        return false;
    }

    public bool checkIfGDPRAgreedPolicyUpdates()
    {
        return false;
    }

    public void showGDPRDialog(string callbackObjectName)
    {
    }
}

static class CMPSdk
{
    internal const string NotAvailable = "WeChat is not available";

    internal static T Create<T>() where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name);
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go.AddComponent<T>();
    }
}
