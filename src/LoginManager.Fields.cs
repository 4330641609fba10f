using UnityEngine;

// LoginManager's fields (the methods are in LoginManager.cs).
public partial class LoginManager
{
    // The prefs key holding the guild the player was last told of joining.
    public static readonly string GUILD_ID_FOR_JOIN_NOTIFICATION;

    // Set once the login response has been handled; cleared by a restart.
    public static bool loggedIn;

    [SerializeField]
    private ProgressBarBehaviour m_ProgressBar;

    // This start had no account on the device, so one was created before logging in.
    private bool firstLogin;
    // The account was created in this session (the install is reported once).
    private bool newInstall;
}
