/*
 * Drives account start-up: with no stored user ID it asks the server to create an account, saves
 * the returned credentials in BlitzPlayerPrefs and then logs in with them; otherwise it logs in
 * straight away. Each request is a flat string dictionary, merged with social-platform fields,
 * serialized to JSON and sent through ServerManager with a response callback. Response_Login
 * parses the reply into LoginObj, fills defaults for absent fields, builds BlitzHelper.currentUser
 * and then starts the post-login managers and loads StartScene. Failed, banned or unreadable
 * logins end in a popup that restarts the game, and AccountConflictResolved re-enters login with a
 * conflict flag.
 */
using System;
using UnityEngine.Events;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using VALBEVIK;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Linq = System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Shape of the user.create reply; Response_CreateNewUser copies each field into
    /// BlitzPlayerPrefs, pass under userPass and the others under their own names.
    /// </summary>
    private class newUserLoginObj
    {
        public int userID;
        public string pass;
        public string flarePlatformUserID;
        public string flarePass;
        public string abTest;
    }

    /// <summary>
    /// Nested under LoginObj.flare; only sessionId is read, and it is stored as the sessionID pref.
    /// </summary>
    private class flareLoginResponse
    {
        public bool success;
        public string sessionId;
        public flareLoginData data;
    }

    /// <summary>
    /// Target for the JSON text held in LoginObj.error when the login reply carries code 4.
    /// </summary>
    private class flareErrorData
    {
        public int errorCode;
        public string method;
        public string field;
        public string message;
    }

    private class flareLoginData
    {
        public string sessionId;
        public List<flareUser> userList;
    }

    /// <summary>
    /// Public so AccountConflictResolved can receive the account the player picked; only
    /// platformUserId and password are read there.
    /// </summary>
    public class flareUser
    {
        public string platformUserId;
        public string name;
        public string displayName;
        public string email;
        public int level;
        public string countryCode;
        public string equippedLeaderCardExpansion;
        public string equippedLeaderCard;
        public string dmUserId;
        public string password;
    }

    /// <summary>
    /// Target for the whole login reply, parsed with nulls ignored, so members the reply omits or
    /// sends as null keep their defaults; error therefore stays empty rather than null, which lets
    /// the code 4 branch call Replace on it.
    /// </summary>
    private class LoginObj
    {
        public LoginObj()
        {
            error = string.Empty;
        }

        public bool success;

        public bool newDevice;
        public string error; //used by response "PAUSERR"
        public int showFirstGGift;
        public int userID; //used by response deviceQuery
        public aUser user;
        public userDataObj userData;
        public int code; //used by response "PAUSERR"
        public int errorCode;
        public flareLoginResponse flare;
        public long DBTime;
        public ServerObjects.GuildInfo guildInfo;
        public bool new_store;
        public DailyShopHero dailyShopHero;
        public long eventID;
        public int eventStartTimestamp;
        public int eventEndTimestamp;
        public long eventScoreplusMultDuration;
        public DailyHeroPiece dailyHeroPieces;
        public ServerObjects.EventDataFromServer eventData;
        public long guild_chat_update_time;
        public long guild_activity_log_update_time;
        public ServerObjects.profileStatsObj stats;
        public ServerObjects.GGifts gGifts;
        public ServerObjects.ProgressionEvents allProgressionEventProgress;
        public Dictionary<string, BountyEventProgress> allBountyEventProgress;
    }

    private class aUser
    {

    }

    private class loginGuildInfo
    {
        public int[] chat_prev_2;
        public int[] chat_prev_1;
        public int[] chat_recent;
    }

    /// <summary>
    /// One friendship exp grant between two class IDs from userData.friends; Response_Login adds
    /// exp into classFriendships[classID1][classID2].
    /// </summary>
    private class friendsObj
    {
        public int classID1;
        public int classID2;
        public int exp;
    }

    /// <summary>
    /// Sets the prefs key that holds the last guild ID seen, so Response_Login can tell a newly
    /// joined guild from one already announced.
    /// </summary>
    static LoginManager()
    {
        LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION = "GUILD_ID_FOR_JOIN_NOTIFICATION";
    }

    public void DevStart()
    {
        SceneManager.LoadScene("TestBattleSetup");
    }

    void Start()
    {
        // The login timer is ended in the successful branch of Response_Login, and the progress
        // bar reset here is moved to 0.8 once a login reply arrives.
        ELog.startTimer("login");
        m_ProgressBar.SetCurrentFill(0f);

        //Check if the player has an account on the device already
        if (BlitzPlayerPrefs.HasKey("userID"))
        {
            StartLoginProcess();
        }
        else
        {
            //Create new account
            firstLogin = true;
            // firstLogin is set before creating the account, so the login that follows creation
            // carries the firstLogin flag.
            CreateNewUser();
        }
    }

    //->Login
    //We send the same login msg to server on startup
    public void StartLoginProcess()
    {
        // The guard makes this a no-op until a user ID is saved, so Response_CreateNewUser must
        // write userID before calling here.
        if (BlitzPlayerPrefs.HasKey("userID"))
        {
            AttemptLogin(BlitzPlayerPrefs.GetInt("userID", 0), BlitzPlayerPrefs.GetString("userPass", null), false);
        }
    }

    //This is used by the account linking portion
    private void AttemptLogin(int userID, string pass, bool resolveConflict = false)
    {
        // Every value goes as a string: userID as its decimal text and firstLogin as the bool's
        // ToString, "True".
        Dictionary<string, string> sendObj = new Dictionary<string, string>();

        sendObj.Add("cmd", "user.login");
        sendObj.Add("userID", userID.ToString());
        if (firstLogin)
        {
            sendObj.Add("firstLogin", firstLogin.ToString());
        }
        // pass comes from the userPass pref with a null default, so a stored ID without a stored
        // password is sent with a null pass.
        sendObj.Add("pass", pass);
        sendObj.Add("gameVersion", Application.version);
        sendObj.Add("bundleId", Application.identifier);

        if (resolveConflict)
        {
            sendObj.Add("resolveConflict", "1");
        }

        if (!DevCheats.ignoreSocialLinks)
        {
            // Uses the indexer rather than Add because GetSocialData also sets gameVersion and
            // bundleId; Add would throw ArgumentException on those duplicate keys.
            GetSocialData().ToList().ForEach(x => sendObj[x.Key] = x.Value);
        }

        string json = JsonConvert.SerializeObject(sendObj, Formatting.Indented);

        // The reply arrives later in Response_Login; a null text there means the request itself
        // failed.
        ServerManager.Instance.SendWWWMessage("json", json, "login", Response_Login);
    }

    //->CreateUser

    //New user request
    //-Used on first startup
    //-Used by accounting linking if user selects generate new user
    public void CreateNewUser()
    {
        Dictionary<string, string> sendObj = new Dictionary<string, string>();
        sendObj.Add("cmd", "user.create");
        if (!DevCheats.ignoreSocialLinks)
        {
            // Besides cmd, the social fields are the only data this request sends, so with no
            // platform sign-in the body holds just the command.
            GetSocialData().ToList().ForEach(x => sendObj[x.Key] = x.Value);
        }

        string json = JsonConvert.SerializeObject(sendObj);

        ServerManager.Instance.SendWWWMessage("json", json, "createUser", Response_CreateNewUser);
    }

    /// <summary>
    /// Returns an empty dictionary unless platform sign-in succeeded; otherwise the Unity Social
    /// local user's ID and name, the app version and bundle ID, plus playerId when the platform ID
    /// is non-empty.
    /// </summary>
    private Dictionary<string, string> GetSocialData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        if (SocialManager.Instance.authenticationSuccessful)
        {
            data.Add("googlePlayID", Social.localUser.id);
            data.Add("googlePlayName", Social.localUser.userName);
            data["gameVersion"] = Application.version;
            data.Add("bundleId", Application.identifier);

            if (!String.IsNullOrEmpty(SocialManager.Instance.PlatformID()))
            {
                data.Add("playerId", SocialManager.Instance.PlatformID());
            }
        }
        return data;
    }

    private void Response_CreateNewUser(string text)
    {
        if (text == null)
        {
            // The request failed; ServerManager has shown the connection popup, whose button
            // restarts the game.
            return;
        }
        // All returned fields are persisted before logging in, because StartLoginProcess reads the
        // credentials back from prefs rather than from this object.
        newUserLoginObj userObj = JsonConvert.DeserializeObject<newUserLoginObj>(text);

        BlitzPlayerPrefs.SetInt("userID", userObj.userID);
        ELog.setUserID(userObj.userID);
        BlitzPlayerPrefs.SetString("userPass", userObj.pass);
        BlitzPlayerPrefs.SetString("flarePlatformUserID", userObj.flarePlatformUserID);
        BlitzPlayerPrefs.SetString("flarePass", userObj.flarePass);
        BlitzPlayerPrefs.SetString("abTest", userObj.abTest);
        // Marks the session as a fresh install so a successful Response_Login calls
        // AnalyticsManager.DoInstall.
        newInstall = true;
        // When a new account is created, an XML file in persistent data is deleted if it exists.
        string fileName = Application.persistentDataPath + "/com.paperplanetools.ratebox.RateBoxStatistics.xml";
        Debug.Log(fileName);
        if (System.IO.File.Exists(fileName))
        {
            System.IO.File.Delete(fileName);
        }

        // Continues straight into login with the credentials just saved.
        StartLoginProcess();
    }

    private void Response_Login(string text)
    {
        if (text == null)
        {
            // A null reply means the request failed; the popup's only button restarts the game.
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
                I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect,
                () => { StartSceneManager.RestartGame(); }); // Regular login failed, retry, will fail again
            return;
        }
        // Progress moves from 0 to 0.8 as soon as any reply arrives, before success is checked.
        m_ProgressBar.SetCurrentFill(.8f);
        string json = text;

        Debug.Log("login response: " + json);
        // Newtonsoft cant deal with empty array with an object type. will make it null instead
        json = json.Replace("[]", "null");

        var settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        // BoolConverter comes from ServerManager; StringEnumConverter lets enum members be read
        // from their names.
        settings.Converters.Add(new ServerManager.BoolConverter());
        settings.Converters.Add(new StringEnumConverter());

        LoginObj logObj = JsonConvert.DeserializeObject<LoginObj>(json, settings);
        // The session ID pref is written before success is checked, so failed replies overwrite it
        // too, and a reply without a flare block stores "0".
        string flareSessionID = "0";
        if (logObj.flare != null)
        {
            flareSessionID = logObj.flare.sessionId;
        }
        BlitzPlayerPrefs.SetString("sessionID", flareSessionID);

        if (logObj.success)
        {
            DBTimeHelper.SetLoginTime(logObj.DBTime);

            // Each local starts empty or at a default and is replaced only when the matching
            // userData member is present, so the collections handed to LocalUser are never null;
            // the daily hero and shop members, guildInfo and profileStats stay null when absent.
            Dictionary<int, int> items = new Dictionary<int, int>();

            Dictionary<int, Character> units = new Dictionary<int, Character>();
            Dictionary<int, long> currency = new Dictionary<int, long>();
            Dictionary<int, int> keys = new Dictionary<int, int>();
            // Stamina defaults to keys 1 and 2, each built with zeros; a server stamina map
            // replaces the whole dictionary instead of merging with these.
            Dictionary<int, DataUsedStamina> stamina = new Dictionary<int, DataUsedStamina>
            {
                {1, new DataUsedStamina(1, 0, 0)},
                {2, new DataUsedStamina(2, 0, 0)}
            };
            Dictionary<int, Pet> pets = new Dictionary<int, Pet>();

            DailyHeroPiece dailyHeroPieces = null;
            DailyHeroPieceNew[] dailyHeroPiecesNew = null;

            int[] AB_Groups = new int[] { };

            ServerObjects.GuildInfo guildInfo = null;

            DailyShopHero dailyShopHero = null;
            int[] pvpDefenders = new int[] { };
            int numTrophies = 0;
            int pvpDailyKills = 0;
            long pvpChestResetTS = 0L;
            ActiveQuest[] userActiveQuests = new ActiveQuest[] { };
            long exp = 0L;
            long userCreationTimestamp = 0L;
            friendsObj[] friendsObjArr = null;
            ServerObjects.profileStatsObj profileStats = null;

            Dictionary<string, ServerObjects.TieredGachaProgress> tgProgsDict = new Dictionary<string, ServerObjects.TieredGachaProgress>();
            
            // exp, numTrophies and creationTimestamp copy any nonzero value, while pvpDailyKills
            // and pvpChestResetTS copy only positive ones, so a negative value from the server
            // becomes 0.
            if (logObj.userData.exp != 0)
            {
                exp = logObj.userData.exp;
            }
            if(logObj.userData.friends != null)
            {
                friendsObjArr = logObj.userData.friends;
            }
            if (logObj.userData.items != null)
            {
                items = logObj.userData.items;
            }
            if (logObj.userData.units != null)
            {
                // Capacity follows the server map, but units whose classID has no GSCharacter are
                // logged and skipped, so the result can be smaller; for example 10 server units
                // with one unknown class yield 9.
                units = new Dictionary<int, Character>(logObj.userData.units.Count);

                foreach (KeyValuePair<int, Unit> kvp in logObj.userData.units)
                {
                    var unit = kvp.Value;
                    int id = kvp.Key;
                    GSCharacter CharData = GSCharacter.ByClassID(unit.classID);
                    if (CharData == null)
                    {
                        Debug.LogError("The server says the player has classID " + unit.classID + ", but there's no character with that classID in GSCharacter!");
                        continue;
                    }
                    // The server's map key serves as the unit's instance ID, both inside the
                    // Character and as its key here.
                    var unitChar = Character.FromCharacter(CharData, unit.exp, unit.rank, id, unit.upgrades, unit.unitKeys);
                    units[id] = unitChar;
                }
            }
            if (logObj.userData.currency != null)
            {
                currency = logObj.userData.currency;
            }
            if (logObj.userData.keys != null)
            {
                keys = logObj.userData.keys;
            }

            if (logObj.userData.pets != null)
            {
                foreach (var item in logObj.userData.pets)
                {
                    // Pets for which the factory returns null are dropped without logging, unlike
                    // unknown units.
                    var pet = Pet.FromServer(item.Value);

                    if (pet != null)
                    {
                        pets[item.Key] = pet;
                    }
                }
            }

            if (logObj.userData.pvpDefenders != null)
            {
                pvpDefenders = logObj.userData.pvpDefenders;
            }
            if (logObj.userData.numTrophies != 0)
            {
                numTrophies = logObj.userData.numTrophies;
            }
            if (logObj.userData.pvpDailyKills > 0)
            {
                pvpDailyKills = logObj.userData.pvpDailyKills;
            }
            if (logObj.userData.pvpChestResetTS > 0)
            {
                pvpChestResetTS = logObj.userData.pvpChestResetTS;
            }

            if (logObj.userData.stamina != null)
            {
                stamina = logObj.userData.stamina;
            }

            if (logObj.userData.activeQuests != null)
            {
                userActiveQuests = logObj.userData.activeQuests;
            }

            if (logObj.userData.dailyShopHero != null)
            {
                dailyShopHero = logObj.userData.dailyShopHero;
            }

            if (logObj.userData.dailyHeroPieces != null)
            {
                dailyHeroPieces = logObj.userData.dailyHeroPieces;
            }
            if (logObj.userData.dailyHeroPiecesNew != null)
            {
                dailyHeroPiecesNew = logObj.userData.dailyHeroPiecesNew;
            }

            if (logObj.userData.ABGroups != null)
            {
                AB_Groups = logObj.userData.ABGroups;
            }

            if (logObj.userData.creationTimestamp != 0)
            {
                userCreationTimestamp = logObj.userData.creationTimestamp;
            }
            if (logObj.guildInfo != null)
            {
                guildInfo = logObj.guildInfo;
            }
            if (logObj.stats != null)
            {
                profileStats = logObj.stats;
            }

            if (logObj.userData.tiered_gacahs!=null)
            {
                tgProgsDict = logObj.userData.tiered_gacahs;
            }

            // Set data from server
            DataManager.OverrideEventData(logObj.eventData);

            // Checkpoint keys are now based on the tutorial... since it is skippable now.
            // Older users would have played through it already in starter missions so the tracker key would not exist
            int performedTutorialSteps = PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0);
            // Progress is read from Unity PlayerPrefs, not BlitzPlayerPrefs. A count of 3 adds
            // checkpointKeys[1], [2] and [3] with value 1 unless the server already sent them;
            // index 0 is never used, and checkpointKeys needs more entries than the saved count.
            if (performedTutorialSteps > 0)
            {
                for (int i = 1; i <= performedTutorialSteps; i++)
                {
                    if(!keys.ContainsKey(IntroTutorialManager.checkpointKeys[i]))
                        keys.Add(IntroTutorialManager.checkpointKeys[i], 1);
                }
            }

            string name = logObj.userData.username;
            bool hasElogs = logObj.userData.hasElogs;
            // ID and password come from the stored prefs, not from the reply; the rest comes from
            // the locals above, with progression events, guild update times and gGifts taken from
            // the reply unchanged.
            BlitzHelper.currentUser = new LocalUser(BlitzPlayerPrefs.GetInt("userID"),
                                                    name,
                                                    BlitzPlayerPrefs.GetString("userPass"),
                                                    hasElogs,
                                                    exp,
                                                    currency,
                                                    items,
                                                    units,
                                                    keys,
                                                    stamina,
                                                    pets,
                                                    pvpDefenders,
                                                    numTrophies,
                                                    pvpDailyKills,
                                                    pvpChestResetTS,
                                                    userActiveQuests,
                                                    dailyShopHero,
                                                    dailyHeroPieces,
                                                    dailyHeroPiecesNew,
                                                    AB_Groups,
                                                    userCreationTimestamp,
                                                    logObj.allProgressionEventProgress,
                                                    guildInfo,
                                                    logObj.guild_chat_update_time,
                                                    logObj.guild_activity_log_update_time,
                                                    profileStats,
                                                    tgProgsDict,
                                                    logObj.gGifts);
            // Bounty progress is applied after construction rather than through the constructor.
            BlitzHelper.currentUser.UpdateBountyEventProgress(logObj.allBountyEventProgress);
            ELog.setUserID(BlitzHelper.currentUser.ID);
            BuglyAgent.SetUserId(BlitzHelper.currentUser.ID.ToString());

            // Grants are added on top of whatever classFriendships already holds, keyed first
            // class then second: (3,7,50) onto an existing [3][7] of 100 gives 150, while (7,3,50)
            // goes under a separate [7][3] entry.
            if (friendsObjArr != null)
            {
                for (int i = 0; i < friendsObjArr.Length; i++)
                {
                    int classID1 = friendsObjArr[i].classID1;
                    int classID2 = friendsObjArr[i].classID2;
                    int extraExp = friendsObjArr[i].exp;

                    if (BlitzHelper.currentUser.classFriendships.ContainsKey(classID1))
                    {
                        if (BlitzHelper.currentUser.classFriendships[classID1].ContainsKey(classID2))
                        {
                            BlitzHelper.currentUser.classFriendships[classID1][classID2] += extraExp;
                        }
                        else
                        {
                            BlitzHelper.currentUser.classFriendships[classID1][classID2] = extraExp;
                        }
                    }
                    else
                    {
                        var mainDict = new Dictionary<int, int> { { classID2, extraExp } };
                        BlitzHelper.currentUser.classFriendships.Add(classID1, mainDict);
                    }
                }
            }
            // The timer ends and loggedIn is set once currentUser is fully built, before the
            // post-login managers start.
            ELog.endTimer("login");
            loggedIn = true;

            if (newInstall)
            {
                AnalyticsManager.Instance.DoInstall();
            }

            Debug.Log("[LoginManager] it's time to initialize the AdManager.");
            ServerManager.Instance.InitAdManager();

            // Dungeon info comes from a separate request; DraftDungeonManager is initialized only
            // when both the reply and its dungeonInfo are non-null, and nothing below waits for
            // it.
            ServerManager.Instance.SendMSG_getPostLoginDraftDungeonInfo(
                response =>
                {
                    if (response != null)
                    {
                        if (response.dungeonInfo != null)
                        {
                            DraftDungeonManager.Instance.Initialize(response.dungeonInfo);
                        }
                    }
                });

            // Send dungeon updated progress before you enter the dungeon screen
            DailyDungeonManager.Instance.UpdateProgress();
            TowerManager.Instance.UpdateProgress();

            AdUnitManager.Instance.Initialize(null);

            // Check to hand out the daily rewards.
            DailyRewardsManager.SendServerMSGDailyRewardProgress();

            AnalyticsManager.Instance.DoSessionStart();
            
            QuestManager.Instance.Init();

            // StartScene is loaded only if it has not run yet; otherwise login refreshes
            // currentUser and the managers without changing scene.
            if (!BlitzHelper.startSceneRan)
            {
                // Start The game!
                SceneManager.LoadScene("StartScene");
            }

            // Notify if the player has joined a Guild.
            if (guildInfo != null && guildInfo.guildID > 0)
            {
                // The saved ID decides whether joining is announced: saved 0 with guildID 12
                // notifies and saves 12, the next login with 12 stays quiet, and a login with no
                // guild resets the save to 0, so rejoining is announced again.
                int savedGuildID = BlitzPlayerPrefs.GetInt(GUILD_ID_FOR_JOIN_NOTIFICATION, 0);

                if (savedGuildID <= 0 || savedGuildID != guildInfo.guildID)
                {
                    QuestManager.Instance.OnGuildJoinedOrCreated();
                    AlertManager.Notify(AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED,
                                        AlertManager.Alert.DEFAULT_UNIQUE_ID, AlertManager.Alert.DEFAULT_QUANTITY, 
                                        AlertManager.AlertType.New, AlertManager.AlertCategory.GuildJoined);
                }

                BlitzPlayerPrefs.SetInt(GUILD_ID_FOR_JOIN_NOTIFICATION, guildInfo.guildID);
            }
            
            else
            {
            
                BlitzPlayerPrefs.SetInt(GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
            
            }

            // Queued purchases are handled last, after the user and managers above are set up.
            IAPPurchaser.Instance.ProcessQueuedPurchasesFromBeforeLogin();
        }
        else if (!logObj.success && logObj.code == 4)
        {
            // For code 4 the error text is parsed as JSON after every "//" is removed, and the
            // player then gets the same restart popup as a generic failure.
            string jsonErrorLogMsg = logObj.error.Replace("//", string.Empty);
            var errorSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            var errorData = JsonConvert.DeserializeObject<flareErrorData>(jsonErrorLogMsg, errorSettings);
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
                I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect,
                () => { StartSceneManager.RestartGame(); });
            return;
        }
        else if (!logObj.success && logObj.errorCode == 1) //banned
        {
            // Both buttons restart the game; the second first calls menu_Options02.CSEmail with
            // the user ID and username from the reply's userData.
            PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
                I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Banned,
                I2.Loc.ScriptLocalization.TXT_UI_Generic_OKAY,
                I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Contact, () =>
                {
                    StartSceneManager.RestartGame();
                },
                () =>
                {
                    menu_Options02.CSEmail("Dark Moon Feedback - Account suspended", logObj.userData.userID, logObj.userData.username, 0);
                    StartSceneManager.RestartGame();
                }, ColorConstants.buttonBlue, ColorConstants.buttonGreen);
            return;
        }
        else
        {
            // Any other reply, including a failure with no recognised code, ends in the restart
            // popup.
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
                I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect,
                () => { StartSceneManager.RestartGame(); }); // Regular login failed, retry, will fail again
            return;
        }
    }

    private void Contact(int userID)
    {
    }

    /// <summary>
    /// Called once the player has chosen among conflicting accounts: the chosen platform ID and
    /// password replace the stored flare credentials, then login is retried with the stored user ID
    /// and resolveConflict set to "1".
    /// </summary>
    public void AccountConflictResolved(flareUser chosenUser)
    {
        //We need to select a user account before we can continue
        BlitzPlayerPrefs.SetString("flarePlatformUserID", chosenUser.platformUserId);
        BlitzPlayerPrefs.SetString("flarePass", chosenUser.password);

        AttemptLogin(BlitzPlayerPrefs.GetInt("userID", 0), BlitzPlayerPrefs.GetString("userPass", null), true);
    }
}
