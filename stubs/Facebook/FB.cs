// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, its delegates, ILoginResult, AccessToken.
// Initialises, never logs in: a log-in attempt comes back cancelled and no access token is set.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public sealed class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; }

        public string UserId { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static readonly List<string> AskedPermissions = new List<string>();

        public static int AppActivations { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            AppActivations++;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (permissions != null) AskedPermissions.AddRange(permissions);
            callback?.Invoke(new LoginResult());
        }

        sealed class LoginResult : ILoginResult
        {
            public bool Cancelled => true;
        }
    }
}
