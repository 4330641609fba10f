// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, its delegates, ILoginResult, AccessToken.
// Initialises, not logged in at the start: a log-in the player asks for succeeds as one local user, whose
// id is the setting STANDIN_FACEBOOK_ID (default "fb-local-user"), and sets the access token.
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
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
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
            AccessToken.CurrentAccessToken = new AccessToken { UserId = System.Environment.GetEnvironmentVariable("STANDIN_FACEBOOK_ID") ?? "fb-local-user" };
            callback?.Invoke(new LoginResult());
        }

        sealed class LoginResult : ILoginResult
        {
            public bool Cancelled => false;
        }
    }
}
