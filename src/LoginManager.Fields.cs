using System.Collections.Generic;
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

    // The player's record in the login response (LoginObj.userData), as the server sends it.
    private class userDataObj
    {
        public int userID;
        public string username;
        public bool hasElogs;
        public long exp;
        public friendsObj[] friends;
        public Dictionary<int, int> items;
        public Dictionary<int, Unit> units;
        public Dictionary<int, long> currency;
        public Dictionary<int, int> keys;
        public Dictionary<int, Pet> pets;
        public int[] pvpDefenders;
        public int numTrophies;
        public int pvpDailyKills;
        public long pvpChestResetTS;
        public Dictionary<int, DataUsedStamina> stamina;
        public ActiveQuest[] activeQuests;
        public DailyShopHero dailyShopHero;
        public DailyHeroPiece dailyHeroPieces;
        public DailyHeroPieceNew[] dailyHeroPiecesNew;
        public int[] ABGroups;
        public long creationTimestamp;
        public Dictionary<string, ServerObjects.TieredGachaProgress> tiered_gacahs;
    }
}
