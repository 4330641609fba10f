/*
 * Acts as the game's client for a JSON-over-HTTP game server. Most SendMSG_ methods build a
 * command dictionary, serialize it with GenerateSendJson (a few use hand-built strings), and pass
 * it to SendHTTPMessage. SendHTTPMessage applies a sliding-window send limit and then starts the
 * SendWWWMessageEnum coroutine, which posts the payload, retries failed attempts within a
 * 60-second budget, shows a small loading indicator when a reply is slow, and keeps a session-ID
 * header in wwwHeaders that later requests send again. WWWResponseReceived then decrypts the body
 * if needed, parses it into ServerObj_Response, and either reports failure through callbacks and
 * popups or hands the result to m_serverResponder. Some key grants are stored in PlayerPrefs
 * instead of being sent, and they go out in one request when the app loses focus; regaining focus
 * refreshes server time and can restart the game after a long absence.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ServerObjects;
using DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using I2.Loc;

public partial class ServerManager : MonoBehaviour
{
    public partial class AddItemObj
    {
        /// <summary>
        /// Pairs an item id with a quantity; SendMSG_addItems serializes a list of these as the
        /// entries of the items array in a dev.addItems payload.
        /// </summary>
        public AddItemObj(int iID, int q)
        {
            itemID = iID;
            quantity = q;
        }
    }

    public partial class GoalProgressObj
    {
        /// <summary>
        /// Carries one quest's progress value; SendMSG_setDailyGoalProgress sends an array of these
        /// as the quests field of quest.setProgress.
        /// </summary>
        public GoalProgressObj(int userQuestDailyID, float progress)
        {
            this.userQuestDailyID = userQuestDailyID;
            this.progress = progress;
        }
    }

    /// <summary>
    /// PlayerPrefs key format for a batched key's pending count, filled with the key id; for
    /// example, id 20 gives BatchedServerKey_20.
    /// </summary>
    private const string BATCHED_SERVER_KEYS_PREFKEY = "BatchedServerKey_{0}";
    /// <summary>
    /// Key ids that are never sent one at a time: SendMSG_addKey, SendMSG_addKeys and
    /// ValidateKeyArray send them to BatchServerKey instead, and SendBatchedServerKeys scans
    /// exactly this list when flushing. An id added here is therefore flushed in batches, while an
    /// id removed from here keeps any stored count unsent.
    /// </summary>
    private static readonly int[] BATCHED_SERVER_KEYS = new int[] { 20, 21, 22, 24, 26, 27, 601 };

    /// <summary>
    /// Seconds after the first attempt before the small loading indicator appears; the clock starts
    /// once per request, so time spent on failed attempts and retry waits counts toward it.
    /// </summary>
    private const float SERVER_DELAY_SHOW_LOAD_TIME = 4.0f;
    /// <summary>
    /// Backing field for Instance, filled by the lazy getter below.
    /// </summary>
    private static ServerManager instance = null;
    /// <summary>
    /// When true, the outgoing field is AES-encrypted and its IV is sent in an ivBase64 header;
    /// while false, payloads go as plain JSON. Response decryption ignores this flag and runs
    /// whenever a reply carries an ivBase64 header.
    /// </summary>
    private static bool useEncryption = false;

    /// <summary>
    /// Creates a persistent GameObject carrying this component on first access, and returns that
    /// same component afterwards. Once the component is destroyed, Unity's overloaded null
    /// comparison makes the getter build a fresh one, with empty session headers and rate-limit
    /// slots.
    /// </summary>
    public static ServerManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject();
                go.name = "ServerManager";
                instance = go.AddComponent<ServerManager>();
                // Keeps the manager, its running request coroutines and its session headers alive
                // across scene loads.
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    /// <summary>
    /// Sends every batched key with a positive stored count in one request; ids outside
    /// BATCHED_SERVER_KEYS are not read even if a count was stored under their pref name. Nothing
    /// is sent when no count is positive. Stored counts are lowered only when the server confirms,
    /// inside SendMSG_addBatchedKeys, so calling this twice before a reply sends the same counts
    /// twice.
    /// </summary>
    public void SendBatchedServerKeys()
    {
        Dictionary<int, int> pendingKeys = new Dictionary<int, int>(10);

        for (int i = 0; i < BATCHED_SERVER_KEYS.Length; ++i)
        {
            string key = string.Format(BATCHED_SERVER_KEYS_PREFKEY, BATCHED_SERVER_KEYS[i]);
            int qty = PlayerPrefs.GetInt(key, 0);
            // Zero or negative totals are skipped, so a key whose count was brought back to zero
            // by a confirmed send drops out of later flushes.
            if (qty > 0)
            {
                pendingKeys.Add(BATCHED_SERVER_KEYS[i], qty);
            }
        }

        if (pendingKeys.Count > 0)
        {
            SendMSG_addBatchedKeys(pendingKeys);
        }
    }

    /// <summary>
    /// Adds quantity to the PlayerPrefs count stored for key, starting from 0 when none exists. The
    /// quantity is not range-checked; SendMSG_addBatchedKeys relies on this to subtract confirmed
    /// amounts by passing a negative value. Example: a stored 2 followed by BatchServerKey(20, 3)
    /// leaves 5 under BatchedServerKey_20.
    /// </summary>
    public void BatchServerKey(int key, int quantity)
    {
        // Ids of zero or below are refused with an error log, and PlayerPrefs stays unchanged.
        if (key <= 0)
        {
            Debug.LogError("ServerManager.BatchServerKey: Trying to batch invalid key with id \"" + key + "\".");
            return;
        }

        string keyPrefKey = string.Format(BATCHED_SERVER_KEYS_PREFKEY, key);
        // Reads and writes the same pref, so repeated calls add up instead of overwriting each
        // other.
        PlayerPrefs.SetInt(keyPrefKey, PlayerPrefs.GetInt(keyPrefKey, 0) + quantity);
    }

    /// <summary>
    /// Marks a ServerManager placed directly in a scene as persistent too, not only one created
    /// through Instance.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Acts only when the focus state actually changes, and only after login. Losing focus records
    /// the current server timestamp, marks the time as needing a refresh, and flushes batched keys.
    /// Regaining focus asks DBTimeHelper for fresh server time; when that arrives,
    /// OnServerTimeUpdated decides whether the absence was long enough to restart the game.
    /// </summary>
    private void OnApplicationFocus(bool focused)
    {
        // OnApplicationPause also routes here, and one transition can produce both a pause report
        // and a focus report, so this comparison turns the second report into a no-op.
        if (focused == this.isFocused)
        {
            return;
        }

        // The new state is stored before the login check, so focus changes that happen before
        // login still keep isFocused in step for later calls.
        this.isFocused = focused;

        if (!LoginManager.loggedIn)
        {
            return;
        }

        if (focused)
        {
            // OnServerTimeUpdated is passed as the completion callback, so the length of the
            // absence is measured only after the refreshed time is available.
            DBTimeHelper.UpdateTimeFromServer(OnServerTimeUpdated);
        }
        else
        {
            // Taken from DBTimeHelper, the same clock OnServerTimeUpdated reads after the refresh,
            // so the difference between the two is in that clock's units.
            this.m_LostFocusTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
            DBTimeHelper.SetTimeDirty();
            // Flushing on loss of focus lets pending key counts go out while the app is still
            // running, before it may be suspended or closed.
            this.SendBatchedServerKeys();
        }

        Debug.Log("App " + (focused ? "focused" : "backgrounded"));
    }

    /// <summary>
    /// Maps pause to loss of focus and resume to focus, so pause events share the dedupe and login
    /// checks of OnApplicationFocus.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        Debug.Log("ServerManager.OnApplicationPause: Application paused: " + paused + ".");
        OnApplicationFocus(!paused);
    }

    /// <summary>
    /// Drops the stored request headers, including any session ID, and leaves an empty dictionary.
    /// The session-ID pickup in SendWWWMessageEnum runs only while wwwHeaders is null, so after
    /// this call a new session ID is adopted only once a login-style payload has set wwwHeaders
    /// back to null.
    /// </summary>
    public void ClearData()
    {
        if (wwwHeaders != null)
        {
            wwwHeaders.Clear();
        }
        wwwHeaders = new Dictionary<string, string>();
    }

    /// <summary>
    /// Sends without a raw-string callback, so replies reach the caller only as a parsed
    /// ServerObj_Response. fieldName is the form field that carries the payload; every sender in
    /// this class uses json.
    /// </summary>
    public void SendHTTPMessage(string fieldName, string fieldString, string source, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true, bool showPopupOnError = true)
    {
        SendWWWMessage(fieldName, fieldString, source, null, processedCallback, showSmallLoad, showPopupOnError);
    }

    /// <summary>
    /// Entry point for every request. It limits how many requests start within each m_MessageTimer
    /// seconds, then runs SendWWWMessageEnum as a coroutine on this component, so the call returns
    /// before any reply arrives. A refused request records an analytics failure and then either
    /// shows a restart popup or, when popups are off, gives processedCallback null; the raw
    /// callback is not called in that case.
    /// </summary>
    public void SendWWWMessage(string fieldName, string fieldString, string source, Action<string> callback = null, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true, bool showPopupOnError = true)
    {
        //test limit
        Debug.Log("<color=green>[SERVER MANAGER] --> </color> sending " + source);

        // While m_Inited is false, each call reads the window length and the limit from
        // GSProperties again; a value of zero or below keeps the current m_MessageTimer or
        // m_MaxMessageCount.
        if (!m_Inited)
        {
            int timer = GSProperties.ByIdAsInt("minMessageBlockTime");
            if (timer > 0)
                m_MessageTimer = timer;
            int messageCount = GSProperties.ByIdAsInt("maxMessagesInABlock");
            if (messageCount > 0)
                m_MaxMessageCount = GSProperties.ByIdAsInt("maxMessagesInABlock");
        }

        // The slot array is sized from m_MaxMessageCount the first time it is used. A limit read
        // later from GSProperties changes the comparison below but not the number of slots.
        if (m_ServerMessages == null)
            m_ServerMessages = new UInt64[m_MaxMessageCount];

        int messageTotal = 0;
        bool dontModify = false;
        UInt64 timestamp;
        // Uses local wall-clock time rather than Time.realtimeSinceStartup, so the window follows
        // the device clock.
        DateTime time = DateTime.Now;
        // Slots whose ticks are at or before this point lie outside the window and can be reused.
        // Example: with a 10-second window at 12:00:30, the window starts at 12:00:20, so a slot
        // stamped 12:00:15 is free and one stamped 12:00:25 still counts.
        DateTime earliestMatter = time.AddSeconds(-m_MessageTimer);
        timestamp = (UInt64)earliestMatter.Ticks;
        // Counts the slots still inside the window, then claims the first free slot for this send
        // and counts it as well; dontModify limits each call to one claimed slot, and later free
        // slots are not counted. If no slot is free, the total equals the slot count and nothing
        // is overwritten. Example with 5 slots and a limit of 5: three recent slots plus a free
        // one give 4, which passes; four recent slots plus a free one give 5, which is refused but
        // still keeps its new timestamp.
        for (int i = 0; i < m_ServerMessages.Length; ++i)
        {
            if (timestamp >= m_ServerMessages[i])
            {
                if (!dontModify)
                {
                    // DateTime.Now is read again here, so the stamp can be slightly later than
                    // time; changing the device clock can make stored stamps look older or newer
                    // than they are.
                    m_ServerMessages[i] = (UInt64)DateTime.Now.Ticks;
                    ++messageTotal;
                    dontModify = true;
                }
            }
            else
                ++messageTotal;
        }
        //end server spam test

        if (messageTotal < m_MaxMessageCount)
        {
            // The coroutine runs on this MonoBehaviour, so the request stops if its GameObject is
            // deactivated or destroyed; scene loads do not stop it because the object is
            // persistent.
            StartCoroutine(SendWWWMessageEnum(fieldName, fieldString, source, callback, processedCallback, showSmallLoad, showPopupOnError));
        }
        else
        {
            // Refused sends are reported to analytics under the fixed name SendWWWMessage rather
            // than the command name.
            Singleton<AnalyticsManager>.Instance.ServerCallFailure("SendWWWMessage", Time.realtimeSinceStartup, "TO MANY SERVER MESSAGES SENT AT ONCE");
            if (showPopupOnError)
            {
                // With popups on, the only choice offered is a game restart, and processedCallback
                // is not called.
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Issue, ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect, () =>
                {
                    StartSceneManager.RestartGame();
                });
            }
            else if (processedCallback != null)
            {
                processedCallback(null);
            }
        }
    }

    /// <summary>
    /// Turns the send into a flag for the polling loop in SendWWWMessageEnum: it waits until the
    /// request finishes, whatever the outcome, then calls onComplete.
    /// </summary>
    private IEnumerator SendCoroutine(UnityWebRequest www, Action onComplete)
    {
        yield return www.Send();
        onComplete();
    }

    /// <summary>
    /// Performs one logical request as a coroutine. It builds the form once, makes up to 13
    /// attempts within a 60-second budget, updates the session headers from the final reply, and
    /// hands that reply to WWWResponseReceived. If the last attempt still has a transport error, it
    /// reports analytics, hides the indicator, and either shows a restart popup or gives
    /// processedCallback null, without calling WWWResponseReceived. Starting this method directly
    /// bypasses the rate limit in SendWWWMessage.
    /// </summary>
    public IEnumerator SendWWWMessageEnum(string fieldName, string fieldString, string source, Action<string> callback = null, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true, bool showPopupOnError = true)
    {
        bool showingLoad = false;

        // Real time since startup ignores Time.timeScale, so slowed or paused game time does not
        // stretch the loading delay or the retry spacing.
        float startSend = Time.realtimeSinceStartup;
        // The server response is typically super fast (< 1s), but occasionally it seems to hang for awhile (sometimes 30ish seconds).
        // After a few seconds, start showing a little spinny thing to give the user some feedback that something is going on behind the scenes
        float showLoadTime = startSend + SERVER_DELAY_SHOW_LOAD_TIME;

        // Filled by BouncyCastleEncrypt only when encryption is on. Because postData is built
        // once, every retry reuses the same IV and ciphertext.
        string ivBase64 = null;
        Dictionary<string, string> postData = new Dictionary<string, string>()
        {
            { fieldName, useEncryption ? BouncyCastleEncrypt(fieldString, out ivBase64) : fieldString }
        };

        //Retry Related
        int retryCount = 0;
        // retryCount runs from 0 up to 12, allowing at most 13 attempts; the 60-second budget
        // below usually ends the loop first.
        int maxRetries = 12;
        // Only allow retries at this rate (in seconds) -- this will prevent re-sends even if the server is disconnected before it can send a response so that processedCallback is never run
        float minimumRetrySecondsDelta = 5.0f;
        // Earliest time the next attempt may start; it is reset when each attempt begins.
        float nextRetryAllowed = 0;

        UnityWebRequest www = null;

        // Total budget in seconds, measured from the first attempt. It is checked only between
        // attempts, so an attempt started just before the limit can run past it by up to its own
        // timeout. Example: attempts that fail at once start at 0, 5, 10 and so on up to 55
        // seconds; after the twelfth, the wait ends near 60 seconds and the loop stops before
        // retryCount reaches its cap.
        float retryTime = 60f;
        float retryStart = Time.realtimeSinceStartup;
        float timeout = Time.realtimeSinceStartup + retryTime;
        while (Time.realtimeSinceStartup < timeout && retryCount <= maxRetries)
        {
            // Each attempt creates a fresh request from the same postData, form-encoded into one
            // field named by fieldName.
            www = null; //reset
            //Setup the www form object
            www = UnityWebRequest.Post(Settings.serverAddress, postData);
            // Set timeout to 10 seconds
            PropertyInfo timeoutProperty = typeof(UnityWebRequest).GetProperty("timeout");
            // If the property cannot be found, no timeout is set, and a stalled attempt can hold
            // the loop until the network layer gives up, which also delays the next budget check.
            if (timeoutProperty != null)
            {
                // This is queue in play mode in the editor compiled for mobile result in this value being stripped from the build. We use reflection
                timeoutProperty.SetValue(www, 10, null);
            }

            if (useEncryption)
            {
                // The server needs this IV to decrypt the field, so the header is added only when
                // the field was encrypted.
                www.SetRequestHeader("ivBase64", ivBase64);
            }

            // Session headers are applied again on every attempt because each attempt is a new
            // UnityWebRequest.
            if (wwwHeaders != null)
            {
                foreach (KeyValuePair<string, string> entry in wwwHeaders)
                {
                    www.SetRequestHeader(entry.Key, entry.Value);
                }
            }

            bool sendComplete = false;
            // Stamped when the attempt starts, so the 5-second spacing includes the attempt's own
            // duration. Example: an attempt that fails after 1.2 seconds waits 3.8 seconds more,
            // while one that reaches the 10-second timeout retries immediately.
            nextRetryAllowed = Time.realtimeSinceStartup + minimumRetrySecondsDelta;

            // The send runs in a second coroutine so that this one can check each frame whether
            // the loading indicator is due.
            StartCoroutine(SendCoroutine(www, () => sendComplete = true));

            while (!sendComplete)
            {
                // Check to see if we need to show the loading display
                if (!showingLoad && Time.realtimeSinceStartup >= showLoadTime)
                {
                    // showLoadTime is fixed from the first attempt, so a request that spends four
                    // seconds across several failed attempts shows the indicator during a later
                    // attempt. showingLoad is set even when showSmallLoad is false; such a request
                    // still reports a delay to analytics afterwards, although no indicator was
                    // shown.
                    showingLoad = true;
                    if (showSmallLoad)
                    {
                        Singleton<LoadingManager>.Instance.ShowSmallLoad();
                    }
                }

                // Keep waiting
                yield return null;
            }

            // If there is no error, break out of the loop, otherwise try again after a bit
            if (www.error == null)
            {
                // A null error ends the loop, leaving www set to the successful request for the
                // code below.
                break;
            }
            else
            {
                Debug.LogWarning("error response, source: " + source + " - (retryCount " + retryCount + "/" + maxRetries + "  time: " + (Time.realtimeSinceStartup - retryStart).ToString("0.0") + " / " + retryTime.ToString("0.0") + ") error: " + www.error + ", response code: " + www.responseCode);
                // Wait for the delta before retrying
                float retryDelay = nextRetryAllowed - Time.realtimeSinceStartup;
                // No wait is added when the attempt already took five seconds or more.
                if (retryDelay > 0)
                    yield return new WaitForSecondsRealtime(retryDelay);
                // The count rises only after a failed attempt, so the loop condition sees the
                // number of attempts made so far.
                retryCount++;
                // Loop around for a retry
            }
        }



        //Error handling
        if (www.error != null)
        {
            // Reached when the budget or the attempt cap ran out while the last request still
            // reported an error.
            Debug.LogError("error response, source: " + source + " - (no more retries) error: " + www.error + ", response code: " + www.responseCode);

            string cmdName = source;

            // The payload is parsed only to find its cmd value for analytics. fieldString is the
            // plaintext even when the posted field was encrypted, and when there is no cmd key the
            // source label is reported instead.
            var deserializeFieldString = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldString);
            if (deserializeFieldString != null && deserializeFieldString.ContainsKey("cmd"))
            {
                cmdName = (string)deserializeFieldString["cmd"];
            }

            // Reports the total time since the first attempt together with the last error text.
            Singleton<AnalyticsManager>.Instance.ServerCallFailure(cmdName, Time.realtimeSinceStartup - startSend, www.error);

            // The loading display shown while retrying is hidden here too, as after a response.
            if (showingLoad && showSmallLoad)
            {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            }

            if (showPopupOnError)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Issue, ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect, () =>
                {
                    StartSceneManager.RestartGame();
                });
            }
            else if (processedCallback != null)
            {
                // With popups off, the caller learns of the failure only through a null response;
                // the raw callback is never called on this path.
                processedCallback(null);
            }

            // Ends the coroutine, so WWWResponseReceived does not run for a transport failure.
            yield break;
        }

        //if a login is sent, clear out the existing www headers; if they are not set and a x-dalnelio-sessionid exists in response headers - we have a new session, replace with new value.
        if (wwwHeaders != null && (fieldString.Contains("login") && fieldString.Contains("userID")))
        {
            // The test is a plain substring search on the payload text, so any payload containing
            // both words, whether in a key or a value, discards the stored headers and lets this
            // reply's session ID take their place.
            wwwHeaders.Clear();
            wwwHeaders = null;
        }

        // A new session ID is adopted only while no headers are stored, so ordinary replies never
        // overwrite an existing session. The comparison with the user.create payload is exact
        // text: it matches only a payload built as that compact literal, not the indented output
        // GenerateSendJson produces for the same command.
        if (wwwHeaders == null && fieldString != "{\"cmd\":\"user.create\"}" &&
            (www.GetResponseHeaders() != null && www.GetResponseHeaders().ContainsKey("X-DALNELIO-SESSIONID")))
        {
            string sessionID = www.GetResponseHeader("X-DALNELIO-SESSIONID");
            // Replaces the whole header set with the single session header, which every later
            // attempt of every request then carries.
            wwwHeaders = new Dictionary<string, string>()
            {
                { "X-DALNELIO-SESSIONID", sessionID }
            };
        }

        // If we had to show a load, hide it now that the response has been received (or an error has occurred)
        if (showingLoad)
        {
            if (showSmallLoad)
            {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            }

            string cmdName = source;

            var deserializeFieldString = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldString);
            if (deserializeFieldString != null && deserializeFieldString.ContainsKey("cmd"))
            {
                cmdName = (string)deserializeFieldString["cmd"];
            }

            // Delay analytics are recorded only for requests that crossed the loading threshold,
            // with the time elapsed since the first attempt.
            Singleton<AnalyticsManager>.Instance.ServerCallDelay(cmdName, Time.realtimeSinceStartup - startSend);
        }

        //Got a response
        WWWResponseReceived(www, source, callback, processedCallback, showPopupOnError);
    }

    /// <summary>
    /// Maps each character to a new one by XOR-ing its low byte with len - i, its distance from the
    /// end, and its high byte with its index i, each result truncated to a byte. Example: in a
    /// 4-character string, index 0 XORs the low byte with 4 and the high byte with 0. Applying the
    /// same values again undoes the XOR, so passing the result through a second time returns the
    /// original string.
    /// </summary>
    private static string ToggleObfuscateString(string str)
    {
        int len = str.Length;
        char[] arr = new char[len];
        for (int i = 0; i < arr.Length; i++)
        {
            char temp = str[i];
            byte lo = (byte)(temp ^ (len - i));
            byte hi = (byte)((temp >> 8) ^ i);
            arr[i] = (char)((hi << 8) | lo);
        }
        // Interning makes repeated calls with the same input return one shared string instance.
        return string.Intern(new string(arr));
    }

    /// <summary>
    /// Encrypts the UTF-8 bytes of input with AES in CBC mode with PKCS7 padding under a fresh
    /// random 16-byte IV. It returns the ciphertext as Base64 and passes the IV out, also as
    /// Base64, through iv_base64. Padding always adds 1 to 16 bytes, so a 20-byte input gives 32
    /// bytes of ciphertext and a 32-byte input gives 48. BouncyCastleDecrypt needs the same IV to
    /// reverse the operation, which is why SendWWWMessageEnum sends it as a header.
    /// </summary>
    public static string BouncyCastleEncrypt(string input, out string iv_base64)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(input);

        SecureRandom random = new SecureRandom();
        byte[] iv_bytes = new byte[16];
        // SecureRandom gives each call its own unpredictable IV, so the same plaintext produces
        // different ciphertext each time.
        random.NextBytes(iv_bytes);
        iv_base64 = Convert.ToBase64String(iv_bytes);

        string obscureKey = ToggleObfuscateString("3b3246b753ÊÝ©Þ²ÁªésÚ·µÆøÚø¡Ú\u007fÁôÛÚëè");

        // Encoding to Base64 here and decoding again at KeyParameter returns the same UTF-8 bytes,
        // so those bytes are the key.
        string keyString = Convert.ToBase64String(Encoding.UTF8.GetBytes(obscureKey));

        AesEngine engine = new AesEngine();
        var blockCipher = new CbcBlockCipher(engine);
        // The padded cipher wraps a CBC layer around the AES engine and stays unused until Init
        // below sets the direction and parameters.
        PaddedBufferedBlockCipher bufferedBlockCipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(engine), new Pkcs7Padding());
        KeyParameter key = new KeyParameter(Convert.FromBase64String(keyString));
        // Uses all 16 bytes of iv_bytes, matching the AES block size that CBC needs for its IV.
        ParametersWithIV keyParamWithIV = new ParametersWithIV(key, iv_bytes, 0, 16);

        // true selects encryption.
        bufferedBlockCipher.Init(true, keyParamWithIV);
        // For encryption, GetOutputSize returns exactly the padded length, so the buffer matches
        // the ciphertext and the Base64 below carries no spare bytes.
        byte[] outputBytes = new byte[bufferedBlockCipher.GetOutputSize(inputBytes.Length)];
        int length = bufferedBlockCipher.ProcessBytes(inputBytes, outputBytes, 0);
        // DoFinal writes the last, padded block after the bytes ProcessBytes already placed at the
        // front of the buffer.
        bufferedBlockCipher.DoFinal(outputBytes, length);

        string encodedJSON = Convert.ToBase64String(outputBytes);

        return encodedJSON;
    }

    /// <summary>
    /// Reverses BouncyCastleEncrypt: it Base64-decodes input, decrypts with the same key and the
    /// given IV, and removes the PKCS7 padding. A wrong key or damaged input usually makes DoFinal
    /// throw on the padding, and WWWResponseReceived catches that and treats the reply as
    /// unreadable.
    /// </summary>
    public static string BouncyCastleDecrypt(string input, string iv_base64)
    {
        string obscureKey = ToggleObfuscateString("3b3246b753ÊÝ©Þ²ÁªésÚ·µÆøÚø¡Ú\u007fÁôÛÚëè");

        string keyString = Convert.ToBase64String(Encoding.UTF8.GetBytes(obscureKey));
        byte[] inputBytes = Encoding.UTF8.GetBytes(input);
        // The IV must decode to at least 16 bytes, because ParametersWithIV takes 16 bytes from
        // offset 0.
        byte[] iv_bytes = Convert.FromBase64String(iv_base64);

        AesEngine engine = new AesEngine();

        var blockCipher = new CbcBlockCipher(engine);
        PaddedBufferedBlockCipher bufferedBlockCipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(engine), new Pkcs7Padding());
        KeyParameter key = new KeyParameter(Convert.FromBase64String(keyString));
        ParametersWithIV keyParamWithIV = new ParametersWithIV(key, iv_bytes, 0, 16);
        // The ciphertext itself comes from Base64, so a body that is not valid Base64 throws here
        // before any decryption.
        byte[] outputBytes = Convert.FromBase64String(input);

        bufferedBlockCipher.Init(false, keyParamWithIV);
        // For decryption, GetOutputSize is an upper bound that still includes the padding bytes,
        // so the buffer can end in unused zero bytes.
        byte[] comparisonBytes = new byte[bufferedBlockCipher.GetOutputSize(outputBytes.Length)];
        int length = bufferedBlockCipher.ProcessBytes(outputBytes, comparisonBytes, 0);
        bufferedBlockCipher.DoFinal(comparisonBytes, length);
        // Trimming NUL characters removes those unused trailing bytes, together with any NUL
        // characters the plaintext itself began or ended with.
        return Encoding.UTF8.GetString(comparisonBytes, 0, comparisonBytes.Length).Trim('\0');
    }

    #region accounts

    //VILLAGE


    public void SendMSG_getUserGachaItems(string boxID, Action<ServerObj_Response> processedCallback = null)
    {
        // Like most senders below, this builds a dictionary whose cmd entry names the server
        // command, serializes it with GenerateSendJson and posts it under the json field. The
        // third argument to SendHTTPMessage is the source label used in logs and analytics and
        // passed to m_serverResponder with the reply.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.getUserGachaItems");
        keyVals.Add("boxID", boxID);
        string sendString = GenerateSendJson(keyVals);

        SendHTTPMessage("json", sendString, "village", processedCallback);
    }

    public void SendMSG_scheduleRichIOSNotification(string notificationType, int seconds, string text, string image, Action<ServerObj_Response> processedCallback = null)
    {

    }

    public void SendMSG_cancelRichIOSNotification(string scheduledNotificationID, Action<ServerObj_Response> processedCallback = null)
    {

    }

    /// <summary>
    /// Posts the coin amount under village.purchaseCustomCoins with the default flags, so a failure
    /// shows the restart popup.
    /// </summary>
    public void SendMSG_buyCoins(int amount, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.purchaseCustomCoins");
        keyVals.Add("amount", amount);
        string sendString = GenerateSendJson(keyVals);

        SendHTTPMessage("json", sendString, "village", processedCallback);
    }

    /// <summary>
    /// Posts the amount under the village.purchaseCustomQuickLootStamina command, labelled village
    /// like the coin purchase above.
    /// </summary>
    public void SendMSG_buyKitsuneChips(int amount, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.purchaseCustomQuickLootStamina");
        keyVals.Add("amount", amount);
        string sendString = GenerateSendJson(keyVals);

        SendHTTPMessage("json", sendString, "village", processedCallback);
    }

    #endregion


    /////////////////
    //battle //////
    /////////////////
    #region battle

    public void SendMSG_buyIAP(string productID, string receit, string transactionID, Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the product id, the receipt string under the key receit, and the transaction id;
        // the reply is labelled store.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "store.buyIAP");
        keyVals.Add("productID", productID);
        keyVals.Add("receit", receit);
        keyVals.Add("transactionID", transactionID);
        string sendString = GenerateSendJson(keyVals);

        SendHTTPMessage("json", sendString, "store", processedCallback);
    }


    /// <summary>
    /// Development purchase by numeric IAP id with no receipt, labelled dev.buyIAP.
    /// </summary>
    public void SendMSG_buyIAPDev(int iapID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.buyIAP");
        keyVals.Add("iapID", iapID);
        string sendString = GenerateSendJson(keyVals);

        SendHTTPMessage("json", sendString, "dev.buyIAP", processedCallback);
    }

    /// <summary>
    /// unitIDs is serialized as a JSON array of ints, and a null list goes as null.
    /// </summary>
    public void SendMSG_battleStart(int battleID, List<int> unitIDs, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "battle.battleStart");
        keyVals.Add("battleID", battleID);
        keyVals.Add("unitIDs", unitIDs);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "battle", processedCallback);
    }

    /// <summary>
    /// Builds the battle result: each used hero becomes a survival entry with its class id, and
    /// each defeated enemy adds its battleEnemyID string. Null hero or enemy lists produce empty
    /// arrays. The battleOverKey and, for challenge and raid events, the eventID are read from
    /// BattleInitData, so that state must still describe the battle being reported when this is
    /// called.
    /// </summary>
    public void SendMSG_battleOver(bool win, FriendshipObj[] friendExp, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int wavesDefeated = 1, Action<ServerObj_Response> processedCallback = null, float damageDealt = 0)
    {
        List<UnitSurviveObj> unitSurvival = new List<UnitSurviveObj>();
        if (usedHeroes != null)
        {
            for (int i = 0; i < usedHeroes.Count; i++)
            {
                UnitSurviveObj unitSurvive = new UnitSurviveObj();
                unitSurvive.survived = !usedHeroes[i].deathHandler.IsDead();
                unitSurvive.classID = usedHeroes[i].character.classID;
                unitSurvival.Add(unitSurvive);
            }
        }

        // A win replaces the caller's wave count with 1000.
        if (win)
            wavesDefeated = 1000;
        // Enemies are reported by their string battleEnemyID, unlike the numeric unitIDs used for
        // PvP in SendMSG_pvpEndMatch.
        List<string> defeatedUnitIDs = new List<string>();
        if (defeatedEnemies != null)
        {
            for (int i = 0; i < defeatedEnemies.Count; i++)
            {
                defeatedUnitIDs.Add(defeatedEnemies[i].character.battleEnemyID);
            }
        }
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "battle.battleOver");
        keyVals.Add("battleOverKey", BattleInitData.battleOverKey);
        keyVals.Add("friendship", friendExp);
        keyVals.Add("defeatedUnitIDs", defeatedUnitIDs);
        keyVals.Add("wavesDefeated", wavesDefeated);
        keyVals.Add("unitSurvival", unitSurvival);
        keyVals.Add("damageDealt", damageDealt);

        // Other game modes send no eventID key at all.
        if (BattleInitData.gameMode == GameMode.ChallengeEvent || BattleInitData.gameMode == GameMode.RaidEvent)
        {
            keyVals.Add("eventID", BattleInitData.eventID);
        }

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "battle", processedCallback);
    }

    /// <summary>
    /// Requests a quick loot for the battle id, labelled quick loot, with the default indicator and
    /// popup behaviour.
    /// </summary>
    public void SendMSG_quickLoot(int battleID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "battle.quickLoot");
        keyVals.Add("battleID", battleID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "quick loot", processedCallback);
    }

    #endregion
    /////////////////
    //social
    /////////////////
    #region social


    public void SendMSG_testLinkAccount(string platform, string platformUserID)
    {
        // Builds the same payload as SendMSG_LinkAccount but logs it and takes no callback, so
        // nothing from the reply comes back to the caller.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.linkAccount");
        keyVals.Add("platform", platform);
        keyVals.Add("platformUserID", platformUserID);
        string sendString = GenerateSendJson(keyVals);
        Debug.LogWarning("[SOCIAL TEST] linking string: " + sendString);
        SendHTTPMessage("json", sendString, "linkAccount");
    }


    /// <summary>
    /// Links a platform account id to the current user, passing the caller's callback through.
    /// </summary>
    public void SendMSG_LinkAccount(string platform, string platformUserID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.linkAccount");
        keyVals.Add("platform", platform);
        keyVals.Add("platformUserID", platformUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "linkAccount", processedCallback);
    }


    /// <summary>
    /// Sends the platform name and its user id under platformID, unlike the linking calls, which
    /// use platformUserID.
    /// </summary>
    public void SendMSG_checkLinkedAccounts(string platform, string platformID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.checkForlinkedAccount");
        keyVals.Add("platform", platform);
        keyVals.Add("platformID", platformID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "checkLinkedAccounts", processedCallback);
    }


    /// <summary>
    /// Sends the user id and password in the JSON body together with the social platform ids.
    /// </summary>
    public void SendMSG_removeSocialLink(string platform, string platformID, int userID, string password, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.removeSocialLink");
        keyVals.Add("platform", platform);
        keyVals.Add("platformID", platformID);
        keyVals.Add("userID", userID);
        keyVals.Add("password", password);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "removeSocialLink", processedCallback);
    }


    /// <summary>
    /// The given id goes under fbid; SendMSG_OverrideFB below sends the same shape under
    /// facebook.overrideLink.
    /// </summary>
    public void SendMSG_LinkFB(string id, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "facebook.link");
        keyVals.Add("fbid", id);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "linkfb", processedCallback);
    }


    public void SendMSG_OverrideFB(string id, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "facebook.overrideLink");
        keyVals.Add("fbid", id);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "overridefb", processedCallback);
    }

    /// <summary>
    /// Sends the new name under userName; SendMSG_changeUserNameWithCost further down uses the
    /// cost-based command and updates currency itself.
    /// </summary>
    public void SendMSG_changeAccountName(string newName, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.changeName");
        keyVals.Add("userName", newName);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "nameChange", processedCallback);
    }

    #endregion
    /////////////////
    //roster /////
    /////////////////
    #region roster


    public void SendMSG_DonateTokens(int id, int count, int titanId, Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the item id, its quantity and the target titan id under guild.donateToTitan.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.donateToTitan");
        keyVals.Add("itemID", id);
        keyVals.Add("quantity", count);
        keyVals.Add("titanID", titanId);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "donateToTitan", processedCallback);
    }
    #endregion
    /////////////////
    //store ////
    /////////////////
    #region store
    public void SendMSG_dev_addCurrency(int currencyType, int i)
    {
        // Neither dev currency call takes a callback, so their replies go to m_serverResponder
        // with no caller callback attached.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.addCurrency");
        keyVals.Add("currencyType", currencyType);
        keyVals.Add("quantity", i);
        string sendString = GenerateSendJson(keyVals); SendHTTPMessage("json", sendString, "devtool");
    }

    public void SendMSG_dev_emptyCurrency(int currencyType)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.emptyCurrency");
        keyVals.Add("currencyType", currencyType);
        string sendString = GenerateSendJson(keyVals); SendHTTPMessage("json", sendString, "devtool");
    }

    ////////////
    //iphone developer testing
    ////////////


    public void SendMSG_dev_addTrophies(int t)
    {

    }

    /// <summary>
    /// The quantity goes under the short key q, as in SendMSG_villageSummon.
    /// </summary>
    public void SendMSG_storeBuyDailyHero(int classID, int q, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "store.buyDailyHero");
        keyVals.Add("classID", classID);
        keyVals.Add("q", q);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buyDailyHero", processedCallback);
    }


    /// <summary>
    /// Both the store event item id and the schedule id are strings.
    /// </summary>
    public void SendMSG_storeClaimDailyStoreItem(string storeEventItemID, string scheduleID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "store.claimDailyStoreItem");
        keyVals.Add("storeEventItemID", storeEventItemID);
        keyVals.Add("scheduleID", scheduleID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "claimDailyStoreItem", processedCallback);
    }


    ////////////
    //testing vars
    ////////////


    //gets the time for testing.
    public void SendMSG_devGetTime()
    {
        // Dev time query with no callback, so only m_serverResponder sees the reply.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.devGetTime");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "devGetTime");
    }

    //Used to test the check for updating hourly heroes
    public void SendMSG_getDailyHeroes(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "store.getDailyHeros");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getDailyHeros", processedCallback);
    }

    #endregion
    /////////////////
    //misc
    /////////////////
    #region misc

    public void SendMSG_doResetableAction(ResetTimerManager.ResetType resetActionType, Action<ServerObj_Response> processedCallback = null)
    {
        // The reset type is sent as its integer enum value, and keyUsed is fixed at 0.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.doResetableAction");
        keyVals.Add("resetActionType", (int)resetActionType);
        keyVals.Add("keyUsed", 0);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "resetableAction", processedCallback);
    }

    public void SendMSG_getDailyRewardProgress(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "daily_reward.getProgress");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getDailyReward", processedCallback);
    }

    public void SendMSG_claimDailyReward(int dailyRewardID, int dayToClaim, Action<ServerObj_Response> processedCallback = null)
    {
        // Uses the same getDailyReward label as SendMSG_getDailyRewardProgress, so the responder
        // receives both replies under one source name.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "daily_reward.claimReward");
        keyVals.Add("dailyRewardID", dailyRewardID);
        keyVals.Add("day", dayToClaim);

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getDailyReward", processedCallback);
    }

    public void SendMSG_checkTimedKey(Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the command, labelled checkTimedKey, with the default flags.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.checkTimedKey");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "checkTimedKey", processedCallback);
    }

    public void SendMSG_getResetableActionTimes(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.getResetableTimers");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getResetTimers", processedCallback);
    }

    public void SendMSG_addItem(int itemID, int q, bool extra = false, Action<ServerObj_Response> processedCallback = null)
    {
        // Dev item grant; extra goes as JSON true or false because GenerateSendJson does not use
        // BoolConverter.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.addItem");
        keyVals.Add("itemID", itemID);
        keyVals.Add("quantity", q);
        keyVals.Add("extra", extra);
        string sendString = GenerateSendJson(keyVals); SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }


    /// <summary>
    /// Sends the whole AddItemObj list as one items array, so a single reply covers every entry.
    /// </summary>
    public void SendMSG_addItems(List<AddItemObj> additems, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.addItems");
        keyVals.Add("items", additems);
        string sendString = GenerateSendJson(keyVals); SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }


    /// <summary>
    /// This overload sends a claim amount and the one below sends an eventID; both, like
    /// SendMSG_getGuildItem, are labelled event.
    /// </summary>
    public void SendMSG_redeemGuildItem(int giftId, int claimAmount, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.claimGuildItems");
        keyVals.Add("giftId", giftId);
        keyVals.Add("claimAmount", claimAmount);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event", processedCallback);
    }

    // A shared reward event's item: the gifts it holds for the player under that event.
    public void SendMSG_redeemGuildItem(int giftId, string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.claimGuildItems");
        keyVals.Add("giftId", giftId);
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event", processedCallback);
    }

    public void SendMSG_getGuildItem(Action<ServerObj_Response> processedCallback = null)
    {
        // Written as a literal string rather than through GenerateSendJson, so the server receives
        // compact JSON containing only the cmd.
        string sendString = "{\"cmd\":\"guild.getGuildItems\"}";
        SendHTTPMessage("json", sendString, "event", processedCallback);
    }

    public void SendMSG_UpgradeSkill(int unitID, string skillUpgradeID, Action<ServerObj_Response> processedCallback = null)
    {
        // Built by string concatenation: unitID goes as a quoted JSON string and skillUpgradeID is
        // inserted as given, so it must not contain quotes or backslashes.
        string sendString = "{\"cmd\":\"user.upgradeSkill\",\"unitID\":\"" + unitID + "\",\"skillUpgradeID\":\"" + skillUpgradeID + "\"}";
        SendHTTPMessage("json", sendString, "skillUpgrade", processedCallback);
    }

    public void SendMSG_villageCraft(int craftingID, string source, int unitID = -10, Action<ServerObj_Response> processedCallback = null, int qty = 1)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.craft");
        keyVals.Add("craftingID", craftingID);
        keyVals.Add("qty", qty);

        // Only positive unit ids are sent; the default of -10, and any other id of zero or below,
        // leaves unitID out of the payload.
        if (unitID > 0)
        {
            keyVals.Add("unitID", unitID);
        }

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, source, processedCallback);
    }

    /// <summary>
    /// The caller chooses the source label, so the responder sees whatever name the purchasing
    /// screen passes in.
    /// </summary>
    public void SendMSG_storeNonIAPPurchase(string storeItemID, string source, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "store.buyNonIAPItem");
        keyVals.Add("storeItemID", storeItemID);

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, source, processedCallback);
    }

    public void SendMSG_sellUnit(int unitID)
    {
        // unitID goes as a quoted string here, while SendMSG_rankupUnit below sends it as a bare
        // number.
        string sendString = "{\"cmd\":\"village.sellUnit\",\"unitID\":\"" + unitID + "\"}";
        SendHTTPMessage("json", sendString, "sellUnit");
    }

    public void SendMSG_rankupUnit(int unitID)
    {
        string sendString = "{\"cmd\":\"village.rankUpUnit\",\"unitID\":" + unitID + "}";
        // Passes showSmallLoad as false, so no indicator appears even for a slow reply; error
        // popups stay on.
        SendHTTPMessage("json", sendString, "rankUpUnit", null, false);
    }

    /// <summary>
    /// Grants one key. Batched ids are checked first and only stored locally for the next flush;
    /// other ids of zero or below are logged and dropped; any remaining id goes to the quantity
    /// overload with a quantity of 1.
    /// </summary>
    public void SendMSG_addKey(int keyID, bool showSmallLoad = true)
    {
        for (int i = 0; i < BATCHED_SERVER_KEYS.Length; ++i)
        {
            if (keyID == BATCHED_SERVER_KEYS[i])
            {
                BatchServerKey(keyID, 1);
                return;
            }
        }

        if (keyID <= 0)
        {
            Debug.LogError("ServerManager.SendMSG_addKey: Trying to add invalid key with id \"" + keyID + "\".");
            return;
        }

        SendMSG_addKey(keyID, 1, showSmallLoad);
    }

    /// <summary>
    /// Batched ids are stored with the given quantity instead of being sent. Any other positive id
    /// is sent at once as dev.addKey, with the quantity as a bare number and no callback.
    /// </summary>
    public void SendMSG_addKey(int keyID, int quantity, bool showSmallLoad = true)
    {
        for (int i = 0; i < BATCHED_SERVER_KEYS.Length; ++i)
        {
            if (keyID == BATCHED_SERVER_KEYS[i])
            {
                BatchServerKey(keyID, quantity);
                return;
            }
        }

        if (keyID <= 0)
        {
            Debug.LogError("ServerManager.SendMSG_addKey: Trying to add invalid key with id \"" + keyID + "\".");
            return;
        }

        // Hand-built compact JSON; keyID and quantity go as unquoted numbers.
        string sendString = "{\"cmd\":\"dev.addKey\",\"keyID\":" + keyID + ",\"quantity\":" + quantity + "}";
        SendHTTPMessage("json", sendString, "devtool", null, showSmallLoad);
    }

    /// <summary>
    /// Returns, in their original order, the ids to be sent directly, and batches the rest. It
    /// modifies the caller's array by overwriting batched entries with 0. Example: [5, 20, -1, 7]
    /// logs -1, batches 20 and returns [5, 7]. Duplicates are kept, and each batched duplicate adds
    /// 1 to the stored count.
    /// </summary>
    private int[] ValidateKeyArray(int[] keyIDs)
    {
        // Starts at the full length and drops by one for each invalid or batched entry, so it
        // equals the number of entries the copy loop below finds still positive.
        int newArrayLength = keyIDs.Length;

        for (int i = 0; i < keyIDs.Length; i++)
        {
            if (keyIDs[i] <= 0)
            {
                Debug.LogError("ServerManager.ValidateKeyArray: Trying to add invalid key with id \"" + keyIDs[i] + "\".");
                --newArrayLength;
                continue;
            }

            // Strip out any batched keys, batch them instead
            for (int j = 0; j < BATCHED_SERVER_KEYS.Length; ++j)
            {
                if (keyIDs[i] == BATCHED_SERVER_KEYS[j])
                {
                    BatchServerKey(keyIDs[i], 1);
                    // Zeroing marks the entry so the copy loop skips it; the break stops at the
                    // first match in BATCHED_SERVER_KEYS.
                    keyIDs[i] = 0;
                    --newArrayLength;
                    break;
                }
            }
        }

        // Sized from the count kept above, so the copy fills it exactly.
        int[] nonBatchableKeys = new int[newArrayLength];
        int count = 0;
        for (int i = 0; i < keyIDs.Length; i++)
        {
            if (keyIDs[i] > 0)
            {
                nonBatchableKeys[count] = keyIDs[i];
                ++count;
            }
        }

        return nonBatchableKeys;
    }

    /// <summary>
    /// Sends the non-batched ids in one dev.addKeys request; when every id was batched or invalid,
    /// nothing is sent.
    /// </summary>
    public void SendMSG_addKeys(int[] keyIDs, bool showSmallLoad = true)
    {
        // Validate the keys array and batch any valid keys for batching
        keyIDs = ValidateKeyArray(keyIDs);

        if (keyIDs.Length <= 0)
        {
            return;
        }

        // The int array becomes a JSON array, for example [5,7].
        string keys = JsonConvert.SerializeObject(keyIDs);
        string sendString = "{\"cmd\":\"dev.addKeys\",\"keys\":" + keys + "}";
        Debug.LogWarning(" > sending " + sendString);
        SendHTTPMessage("json", sendString, "devtool", null, showSmallLoad);
    }

    /// <summary>
    /// Sends the pending counts as dev.addKeysWithQuantities. Json.NET writes the dictionary as an
    /// object whose keys are the ids as strings, for example {"20":3,"601":1}. Both indicator and
    /// raw callback are off.
    /// </summary>
    private void SendMSG_addBatchedKeys(Dictionary<int, int> keyIDs)
    {
        string keys = JsonConvert.SerializeObject(keyIDs);
        string sendString = "{\"cmd\":\"dev.addKeysWithQuantities\",\"keys\":" + keys + "}";
        Debug.LogWarning(" > sending " + sendString);
        // The sent quantities leave the stored counts once the server has added them, so a failed
        // send keeps them for the next one.
        SendHTTPMessage("json", sendString, "devtool", response =>
        {
            // Any failure leaves the counts as they were: refusals and exhausted retries take the
            // popup path, which skips this lambda, and parse failures or unsuccessful replies
            // reach it as null or with success false.
            if (response != null && response.success)
            {
                foreach (KeyValuePair<int, int> sent in keyIDs)
                {
                    // Subtracting what was sent, rather than clearing the count, keeps grants made
                    // while the request was in flight. Example: 3 sent, 2 more batched meanwhile
                    // gives 5 stored, and 2 remain after the subtraction.
                    BatchServerKey(sent.Key, -sent.Value);
                }
            }
        }, false);
    }

    /// <summary>
    /// Both ids go as quoted strings and no callback is taken.
    /// </summary>
    public void SendMSG_upgradeItemSlot(int unitID, int slotID)
    {
        string sendString = "{\"cmd\":\"village.upgradeItemSlot\",\"unitID\":\"" + unitID + "\",\"slotID\":\"" + slotID + "\"}";
        SendHTTPMessage("json", sendString, "upgradeItemSlot");
    }

    public void SendMSG_villageConsumeUnitEXPItem(int unitID, int itemID, Action<ServerObj_Response> callback)
    {
        // Ids go as quoted strings, unlike the batch variant below, where the items map is
        // inserted as raw JSON.
        string sendString = "{\"cmd\":\"village.consumeUnitEXPItem\",\"unitID\":\"" + unitID + "\",\"itemID\":\"" + itemID + "\"}";
        SendHTTPMessage("json", sendString, "consumeUnitEXPItem", callback);
    }

    public void SendMSG_villageConsumeUnitEXPItems(int unitID, Dictionary<int, int> expItems, Action<ServerObj_Response> callback)
    {
        // The item-to-count map becomes a JSON object keyed by the item id text, for example
        // {"301":5}, while unitID stays a quoted string.
        string items = JsonConvert.SerializeObject(expItems);
        string sendString = "{\"cmd\":\"village.consumeUnitEXPItemsWithQuantities\",\"unitID\":\"" + unitID + "\",\"items\":" + items + "}";
        SendHTTPMessage("json", sendString, "consumeUnitEXPItem", callback);
    }

    public void SendMSG_villagePurchaseMaxStamina(int stamType, int amount, Action<ServerObj_Response> processedCallback = null)
    {
        string sendString = "{\"cmd\":\"village.purchaseMaxStamina\"}";
        SendHTTPMessage("json", sendString, "shop", processedCallback);
    }

    public void SendMSG_devRefillStamina(int stamType, int amount)
    {
    }

    public void SendMSG_devPassTimeDailyRewards(int passSeconds = 86400)
    {

    }

    public void SendMSG_villageSellPet(List<int> petIDs, Action<ServerObj_Response> processedCallback = null)
    {
        // Sells several pets in one request; petIDs becomes a JSON array.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.sellPetMulti");
        keyVals.Add("petIDs", petIDs);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sellPet", processedCallback);
    }

    public void SendMSG_villageEquipPet(int petID, int unitID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Equip, unequip and activate each send the pet id with the target unit id, differing only
        // in command and label.
        keyVals.Add("cmd", "village.equipPetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("unitID", unitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "equipPet", processedCallback);
    }

    public void SendMSG_villageUnequipPet(int petID, int unitID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.unequipPetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("unitID", unitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unequipPetMulti", processedCallback);
    }

    public void SendMSG_villageActivatePet(int petID, int unitID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.activatePetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("unitID", unitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "activatePetMulti", processedCallback);
    }

    /// <summary>
    /// numUpgrades goes under upgradeCount, and the default performs one upgrade.
    /// </summary>
    public void SendMSG_villageUpgradePet(int petID, int numUpgrades = 1, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.upgradePetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("upgradeCount", numUpgrades);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "upgradePetMulti", processedCallback);
    }

    #endregion


    /////////////////
    //pvp
    /////////////////
    #region pvp

    public void SendMSG_pvpPostLogin(Action<ServerObj_Response> processedCallback) //unsure if this check is still required, just used to pass time since login Version 3.0.00
    {
        // Both flags are false: no indicator and no popup, so a failure reaches processedCallback
        // as null or as the unsuccessful response.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.postLogin");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "pvp.postLogin", processedCallback, false, false);
    }

    public void SendMSG_pvpGetOpponents(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.getOpponents");
        string sendString = GenerateSendJson(keyVals);
        // Uses the same silent flags as pvp.postLogin; the refresh and start calls below show the
        // indicator but still suppress popups.
        SendHTTPMessage("json", sendString, "getOpponents", processedCallback, false, false);
    }

    public void SendMSG_pvpRefreshOpponents(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.refreshOpponents");
        string sendString = GenerateSendJson(keyVals);
        // Indicator on and popups off, so a refused or failed refresh returns to the caller
        // instead of prompting a restart.
        SendHTTPMessage("json", sendString, "refreshOpponents", processedCallback, true, false);
    }

    public void SendMSG_pvpStartMatch(int oppID, Action<ServerObj_Response> processedCallback = null)
    {

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.startMatch");
        keyVals.Add("oppID", oppID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "startMatch", processedCallback, true, false);
    }

    public void SendMSG_pvpEndMatch(int pvpID, int oppID, bool win, List<object> heroData, List<object> enemyData, List<BattleCharacter> defeatedEnemies, int[] giveItems = null, string enemyGuildName = "", int enemyGuildFlag = -1, List<object> heroPets = null, List<object> enemyPets = null, Action<ServerObj_Response> processedCallback = null)
    {
        // Asks BrawlManager for the current brawl and, if the current user is in it, sets up the
        // brawl-over notification. This runs whenever GetBrawl answers, independently of the
        // match-over request below.
        BrawlManager bManager = Singleton<BrawlManager>.Instance;
        bManager.GetBrawl(brawl =>
        {
            if (brawl != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
            {
                Singleton<NotificationManager>.Instance.SetupBrawlOver();
            }
        });
        // Defeated enemies are reported by numeric unitID here, unlike the string battleEnemyID
        // used for PvE battles.
        List<int> defeatedUnitIDs = new List<int>();
        if (defeatedEnemies != null)
        {
            for (int i = 0; i < defeatedEnemies.Count; i++)
            {
                defeatedUnitIDs.Add(defeatedEnemies[i].character.unitID);
            }
        }
        // win goes as 1 or 0 rather than as a JSON bool.
        int winLoss = (win == true) ? 1 : 0;

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.matchOver");
        keyVals.Add("pvpID", pvpID);
        keyVals.Add("oppID", oppID);
        keyVals.Add("win", winLoss);
        keyVals.Add("items", giveItems);
        // heroData and enemyData are converted with ToArray, so both must be non-null; the item
        // array and pet lists may be null and are then sent as null.
        keyVals.Add("heroData", heroData.ToArray());
        keyVals.Add("enemyData", enemyData.ToArray());
        keyVals.Add("defeatedUnitIDs", defeatedUnitIDs);
        keyVals.Add("enemyGuildName", enemyGuildName);
        keyVals.Add("enemyGuildFlag", enemyGuildFlag);
        keyVals.Add("heroPets", heroPets);
        keyVals.Add("enemyPets", enemyPets);

        string sendString = GenerateSendJson(keyVals);
        // The cached opponent is cleared before the request is sent, regardless of what the server
        // answers.
        Singleton<BrawlManager>.Instance.ClearCachedOpponent();

        //give optional key if won
        if (win)
        {
            // On a win, grants the first placement-match key the user does not yet hold, at most
            // one per win, through SendMSG_addKey. A batched id is only stored locally; any other
            // id is sent before the match-over request, and both requests pass through the rate
            // limit.
            for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; i++)
            {
                if (!BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[i]))
                {
                    SendMSG_addKey(PvpDB.s_PlacementMatchkeys[i]);
                    break;
                }
            }
        }

        // Sent with the indicator on and popups off, so a failure reaches processedCallback
        // instead of a restart prompt.
        SendHTTPMessage("json", sendString, "pvp", processedCallback, true, false);
    }

    public void SendMSG_pvpGetLogs(Action<ServerObj_Response> processedCallback = null)
    {

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.getPVPLogs");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "pvpLogs", processedCallback, true, false);
    }

    public void SendMSG_pvpSetPVPDefender(List<int> defenders, List<int> defenderPower)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.setPVPDefender");
        keyVals.Add("defenders", defenders);
        keyVals.Add("defenderPower", defenderPower);
        string sendString = GenerateSendJson(keyVals);
        // Takes no callback; the reply goes to m_serverResponder with null callbacks, and popups
        // stay off.
        SendHTTPMessage("json", sendString, "pvp", null, true, false);
    }

    public void SendMSG_pvpGetBrawl(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.getBrawl");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getBrawl", processedCallback);
    }

    public void SendMSG_getEndedBrawl(Action<ServerObj_Response> processedCallback = null)
    {

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.getEndedBrawl");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getEndedBrawl", processedCallback, true, false);
    }

    /// <summary>
    /// Callers can turn the indicator off; popups stay on.
    /// </summary>
    public void SendMSG_getCurrentPVPTournament(Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.getCurrentTournament");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getPVPTourny", processedCallback, showSmallLoad);
    }

    public void SendMSG_getBigBrawlRankings(int seasonID, int minRank, int maxRank, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.getBigBrawlRankings");
        // Requests one season's rank range from minRank to maxRank, with popups suppressed and the
        // indicator under the caller's control.
        keyVals.Add("seasonID", seasonID);
        keyVals.Add("minRank", minRank);
        keyVals.Add("maxRank", maxRank);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getBigBrawlRankings", processedCallback, showSmallLoad, false);
    }

    public void SendMSG_claimBigBrawlRewards(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.claimBigBrawlRewards");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "claimBigBrawlRewards", processedCallback, true, false);
    }

    /// <summary>
    /// Both flags are false, so a failed steal shows nothing and processedCallback receives null or
    /// the unsuccessful response.
    /// </summary>
    public void SendMSG_stealTokenPVP(int attackerUnitID, int targetUnitID, int pvpID, int opponentUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.stealTokenPVP");
        keyVals.Add("attackerUnitID", attackerUnitID);
        keyVals.Add("targetUnitID", targetUnitID);
        keyVals.Add("pvpID", pvpID);
        keyVals.Add("opponentUserID", opponentUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "stealTokenPVP", processedCallback, false, false);
    }

    public void SendMSG_devSimulateTournamentCompetition(int weekID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.devSimulateCompetition");
        keyVals.Add("weekID", weekID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "devtool", processedCallback);
    }

    public void SendMSG_devGenerateTournament(Action<ServerObj_Response> processedCallback = null)
    {

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.generateTournaments");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "pvp", processedCallback);
    }

    public void SendMSG_devGetUnclaimedRewards(Action<ServerObj_Response> processedCallback = null)
    {
        Debug.LogWarning("TEMP SERVER CALL! to be moved to server later");
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.GetUnclaimedPvpRewards");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "pvp", processedCallback);
    }

    #endregion

    /////////////////////
    //messages
    /////////////////////

    #region messages

    public void SendMSG_GetMail(Action<ServerObj_Response> processedCallback = null)
    {
        // Mail and news calls pass showSmallLoad as false, so they never show the indicator;
        // popups stay on.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "mail.getMail");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getmail", processedCallback, false);
    }

    public void SendMSG_setMailRead(int userMailID, int mailID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "mail.setMailRead");
        // Both ids are converted to strings before serialization, so they go as JSON strings
        // rather than numbers.
        keyVals.Add("userMailID", userMailID.ToString());
        keyVals.Add("mailID", mailID.ToString());
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "setMailRead", processedCallback, false);
    }

    public void SendMSG_getMailEx(string language, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "mail.getMailEx");
        // The language code goes under lang, as in SendMSG_GetNews.
        keyVals.Add("lang", language);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getMailEx", processedCallback, false);
    }

    public void SendMSG_getMailRewards(int mailID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "mail.claimRewards");
        // Claims the rewards attached to one mail id, sent as a number, unlike setMailRead.
        keyVals.Add("mailID", mailID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "claimRewards", processedCallback, false);
    }

    // for news notifications
    public void SendMSG_GetNews(string language, Action<ServerObj_Response> processedCallback = null)
    {

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "news.getNews");
        keyVals.Add("lang", language);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getNews", processedCallback, false);
    }

    public void SendMSG_NewsRead(string[] id, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "news.setReadFlag");
        // The news ids go as a JSON array of strings.
        keyVals.Add("newsIDs", id);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "setReadFlag", processedCallback, false);
    }


    #endregion



    #region unsorted
    public void SendMSG_giveUserExp(long amount)
    {
        // The amount is sent as a quoted string, so large long values reach the server as text.
        string sendString = "{\"cmd\":\"village.giveUserExp\",\"amount\":\"" + amount + "\"}";
        SendHTTPMessage("json", sendString, "giveUserExp");
    }

    public void SendMSG_DEV_resetCache()
    {

    }
    #endregion
    /////////////////
    //user/////
    /////////////////

    #region user

    public void SendMSG_qualifier(string qualifier, object value)
    {
        // String values are wrapped in quotes and must not themselves contain quotes or
        // backslashes; any other value is inserted as its ToString text and must print as valid
        // JSON, as an int does. Example: ("age", 30) produces "value":30 and ("name", "x")
        // produces "value":"x".
        if (value is string)
            value = "\"" + value + "\"";

        // Hand-built compact JSON; the qualifier name is quoted and has the same restriction on
        // quotes.
        string sendString = "{\"cmd\":\"user.customerqualifier\",\"qualifier\":\"" + qualifier + "\",\"value\":" + value + "}";
        SendHTTPMessage("json", sendString, "newuser");
    }

    public void SendMSG_claimQuestReward(int userQuestDailyID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.claimRewards");
        // Claims one daily quest's reward by its user-specific quest id, labelled quest like the
        // other quest calls.
        keyVals.Add("userQuestDailyID", userQuestDailyID);

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "quest", processedCallback);
    }

    public void SendMSG_getDailyQuests(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.getDailyQuests");

        string sendString = GenerateSendJson(keyVals);
        // Fetches the daily quests without showing the indicator, while claim and progress calls
        // show it.
        SendHTTPMessage("json", sendString, "quest", processedCallback, false);
    }

    public void SendMSG_devForceGetDailyQuests(Action<ServerObj_Response> processedCallback = null)
    {
    }

    public void SendMSG_setDailyGoalProgress(GoalProgressObj[] questProgress, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.setProgress");
        // The GoalProgressObj array becomes a JSON array of objects.
        keyVals.Add("quests", questProgress);

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "quest", processedCallback);
    }

    public void SendMSG_feedback(string message, string platform, string model, string os, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Sends the feedback text together with the device's platform, model and OS strings.
        keyVals.Add("cmd", "village.feedback");
        keyVals.Add("platform", platform);
        keyVals.Add("model", model);
        keyVals.Add("os", os);
        keyVals.Add("message", message);

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "support", processedCallback);
    }

    public void SendMSG_villageSummon(string summonKeyID, int q, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.summon");
        keyVals.Add("summonKeyID", summonKeyID);
        // The summon key id is a string and the count goes under q.
        keyVals.Add("q", q);

        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "summon", processedCallback);
    }

    public void SendMSG_villageGetTime(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.getTime");
        string sendString = GenerateSendJson(keyVals);
        // The server time query skips the indicator but keeps popups.
        SendHTTPMessage("json", sendString, "getTime", processedCallback, false);
    }

    #endregion

    #region sidequests

    public void SendMSG_getSideQuests(Action<ServerObj_Response> processedCallback = null) //Version 3.0.00
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Every side-quest call in this class passes showSmallLoad as false, including the pick,
        // refresh, accept, hurry, complete and collect calls further down.
        keyVals.Add("cmd", "quest.getSideQuests");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestGet", processedCallback, false);
    }

    #endregion

    /////////////////
    //event/////
    /////////////////
    #region event
    public void SendMSG_eventCollectChallengeEventBattleRewards(string challengeBattleID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.collectChallengeEventBattleRewards");
        // Challenge battle ids are strings, and the reply is labelled challengeEvent.
        keyVals.Add("challengeBattleID", challengeBattleID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "challengeEvent", processedCallback);
    }

    public void SendMSG_eventGetProgressionEventProgress(string progressionEventID, Action<ProgressionEventProgress> callback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getProgressForEvent");
        keyVals.Add("eventID", progressionEventID);
        string sendString = GenerateSendJson(keyVals);
        // Wraps the caller's callback. A successful reply that carries progress updates the
        // current user's copy first; the callback then receives that progress object, or null when
        // the request failed or returned none.
        Action<ServerObj_Response> onResponse = (ServerObj_Response response) =>
        {
            if (response != null && response.success && response.progressionEventProgress != null)
            {
                BlitzHelper.currentUser.UpdateProgressionEventProgress(response.progressionEventProgress);
            }
            if (callback != null)
            {
                callback(response != null ? response.progressionEventProgress : null);
            }
        };
        SendHTTPMessage("json", sendString, "event.getProgressForEvent", onResponse);
    }

    public void SendMSG_eventCollectProgressionReward(string eventID, string goalID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Sends the event and goal ids and passes the caller's callback straight through, unlike
        // the progress query above.
        keyVals.Add("cmd", "event.collectProgressionEventReward");
        keyVals.Add("eventID", eventID);
        keyVals.Add("goalID", goalID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.collectProgressionEventReward", processedCallback);
    }

    public void SendMSG_eventCollectBountyEventWorldRewards(string eventID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // World rewards need only the event id; the goal variant below adds goalID.
        keyVals.Add("cmd", "event.collectBountyEventWorldRewards");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.collectBountyEventWorldRewards", processedCallback);
    }

    public void SendMSG_eventCollectBountyEventGoalRewards(string eventID, string goalID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.collectBountyEventGoalRewards");
        keyVals.Add("eventID", eventID);
        keyVals.Add("goalID", goalID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.collectBountyEventGoalRewards", processedCallback);
    }

    public void SendMSG_devAddProgressionEventProgress(int progress, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.addProgressionEventProgress");
        // Dev call that sends the amount under progressAmount.
        keyVals.Add("progressAmount", progress);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "devAddProgressionEventProgress", processedCallback);
    }

    #endregion


    /////////////////
    //player profiles
    /////////////////
    #region player profiles

    public void SendMSG_getPlayerProfile(int playerID, Action<PlayerProfile> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.getProfile");
        keyVals.Add("targetUserID", playerID);
        string sendString = GenerateSendJson(keyVals);

        // Turns a successful reply into a PlayerProfile for playerID, and gives the callback null
        // for any failure, including a null reply. With no callback, the reply is still passed on
        // to m_serverResponder.
        Action<ServerObj_Response> onResponse = (ServerObj_Response response) =>
        {
            if (processedCallback != null)
            {
                if (response != null && response.success)
                {
                    processedCallback(new PlayerProfile(response, playerID));
                }
                else
                {
                    processedCallback(null);
                }
            }
        };

        SendHTTPMessage("json", sendString, "getprofile", onResponse);
    }

    #endregion

    #region misc

    public void SendMSG_changeUserNameWithCost(string newUserName, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.changeNameWithCost");
        keyVals.Add("userName", newUserName);
        string sendString = GenerateSendJson(keyVals);

        // Applies the returned currency through CurrencyManager before forwarding the response, so
        // the caller sees balances that are already updated.
        Action<ServerObj_Response> flag = (ServerObj_Response response) =>
        {
            if (response != null && response.success && response.currency != null)
            {
                CurrencyManager.updateCurrency(response.currency, "changename");
            }

            if (processedCallback != null)
            {
                processedCallback(response);
            }
        };

        SendHTTPMessage("json", sendString, "changename", flag);
    }

    public void SendMSG_changeAvatar(int avatarID, Action<ServerObj_Response> processedCallback)
    {
        // The avatar id is sent under classID.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "user.changeAvatar");
        keyVals.Add("classID", avatarID);
        string sendString = GenerateSendJson(keyVals);

        SendHTTPMessage("json", sendString, "changeavatar", processedCallback);
    }

    #endregion

    /////////////////
    //tiered gacha
    /////////////////
    #region tiered gacha
    public void SendMSG_BuyTieredGacha(string id, int position, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.openTieredGacha");
        // The tiered box id goes under gacha_id together with the chosen position.
        keyVals.Add("gacha_id", id);
        keyVals.Add("position", position);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "BuyTieredGacha", processedCallback);
    }

    public void SendMSG_BuyGacha(string boxID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.openGacha");
        // The box id is a string and is sent under boxID.
        keyVals.Add("boxID", boxID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "OpenGacha", processedCallback);
    }


    #endregion

    #region token stealing

    public void SendMSG_stealTokenPVE(int attackerUnitID, string battleEnemyID, string battleOverKey, Action<ServerObj_Response> processedCallback)
    {
        // The token-steal senders below all pass showSmallLoad as false while keeping popups,
        // unlike SendMSG_stealTokenPVP, which turns both off.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "battle.stealTokenPVE");
        keyVals.Add("attackerUnitID", attackerUnitID);
        keyVals.Add("battleEnemyID", battleEnemyID);
        keyVals.Add("battleOverKey", battleOverKey);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "stealTokenPVE", processedCallback, false);
    }

    public void SendMSG_stealTokenDraftDungeon(int attackerUnitID, string targetCharacterID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Draft dungeon, daily dungeon and tower steals name the target by a character id string,
        // while the tournament variant below uses a numeric unit id plus the opponent's user id.
        keyVals.Add("cmd", "dungeon.stealTokenDraftDungeon");
        keyVals.Add("attackerUnitID", attackerUnitID);
        keyVals.Add("targetCharacterID", targetCharacterID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "stealTokenDraftDungeon", processedCallback, false);
    }

    public void SendMSG_stealTokenDailyDungeon(int attackerUnitID, string targetCharacterID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "daily_dungeon.stealToken");
        keyVals.Add("attackerUnitID", attackerUnitID);
        keyVals.Add("targetCharacterID", targetCharacterID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "stealToken", processedCallback, false);
    }

    public void SendMSG_stealTokenTower(int attackerUnitID, string targetCharacterID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tower.stealToken");
        keyVals.Add("attackerUnitID", attackerUnitID);
        keyVals.Add("targetCharacterID", targetCharacterID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "stealToken", processedCallback, false);
    }

    public void SendMSG_stealTokenTournamentEvent(int opponentUserID, int attackerUnitID, int targetUnitID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.stealToken");
        keyVals.Add("attackerUnitID", attackerUnitID);
        keyVals.Add("targetUnitID", targetUnitID);
        keyVals.Add("opponentUserID", opponentUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "stealTokenTournamentEvent", processedCallback, false);
    }

    #endregion

    #region dev tools

    public void SendMSG_devEndBrawl()
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dev.endBrawl");
        string sendString = GenerateSendJson(keyVals);
        // Dev call with no callback and no indicator.
        SendHTTPMessage("json", sendString, "endBrawl", null, false);
    }
    #endregion

    #region portal games

    public void SendMSG_portalGetInfo(Action<ServerObj_Response> processedCallback)
    {
        // Portal calls skip the indicator but keep popups.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "portal.getInfo");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getInfo", processedCallback, false);
    }

    public void SendMSG_portalRefresh(bool vip, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "portal.refresh");
        // vip goes as JSON true or false, as do vip and multiPull in the summon below.
        keyVals.Add("vip", vip);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "refresh", processedCallback, false);
    }

    public void SendMSG_portalSummon(bool vip, bool multiPull, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "portal.summon");
        keyVals.Add("vip", vip);
        keyVals.Add("multiPull", multiPull);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "summon", processedCallback, false);
    }

    #endregion

    #region sidequests

    public void SendMSG_getSideQuestsToPickFrom(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.getSideQuestsToPickFrom");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestPick", processedCallback, false);
    }

    public void SendMSG_refreshQuestsToPickFrom(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.refreshSideQuests");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestRefresh", processedCallback, false);
    }

    public void SendMSG_acceptSideQuest(int userSideQuestID, int[] unitIDs, float totalPower, int slot, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.acceptSideQuest");
        keyVals.Add("userSideQuestID", userSideQuestID);
        // unitIDs becomes a JSON array, and totalPower is sent as the float the caller computed.
        keyVals.Add("unitIDs", unitIDs);
        keyVals.Add("slot", slot);
        keyVals.Add("totalPower", totalPower);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestAccept", processedCallback, false);
    }

    public void SendMSG_hurrySideQuest(int userSideQuestID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Hurry, complete and collect each send only the userSideQuestID, differing in command and
        // label.
        keyVals.Add("cmd", "quest.hurrySideQuest");
        keyVals.Add("userSideQuestID", userSideQuestID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestHurry", processedCallback, false);
    }

    public void SendMSG_completeSideQuest(int userSideQuestID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.completeSideQuest");
        keyVals.Add("userSideQuestID", userSideQuestID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestComplete", processedCallback, false);
    }

    public void SendMSG_collectSideQuest(int userSideQuestID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "quest.collectSideQuest");
        keyVals.Add("userSideQuestID", userSideQuestID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "sideQuestCollect", processedCallback, false);
    }

    #endregion

    /**
     *  WARNING: THIS IS FOR TESTING PURPOSES ONLY AND SHOULD NOT BE USED AS PERMANENT INTEGRATION
     */
    #region DevQA_Specific

    public void SendMSG_getDailyHerosTest(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "store.getDailyHerosTest");
        string sendString = GenerateSendJson(keyVals);
        // Uses the same devtool label as the other dev grants and shows no indicator.
        SendHTTPMessage("json", sendString, "devtool", processedCallback, false);
    }


    #endregion

    /**
     *  Roguelike Dungeon:
     * 
     */
    #region Roguelike Dungeon

    public void SendMSG_getPostLoginDraftDungeonInfo(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // The draft dungeon calls below use the default flags, so failures show the restart popup;
        // most of them also send the week number.
        keyVals.Add("cmd", "dungeon.getPostLoginDungeonInfo");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "dungeon.getPostLoginDungeonInfo", processedCallback);
    }

    public void SendMSG_draftDungeonBattleStart(int week, int floorIndex, int battleIndex, List<DungeonUnit> units, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.battleStart");
        keyVals.Add("week", week);
        keyVals.Add("floorIndex", floorIndex);
        keyVals.Add("battleIndex", battleIndex);
        // The DungeonUnit list goes under usingUnits and is serialized by Json.NET from its
        // members.
        keyVals.Add("usingUnits", units);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "battleStart", processedCallback);
    }

    public void SendMSG_draftDungeonBattleEnd(int week, int floorIndex, int battleIndex, bool win, List<DungeonUnit> units, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.battleOver");
        keyVals.Add("week", week);
        keyVals.Add("floorIndex", floorIndex);
        keyVals.Add("battleIndex", battleIndex);
        // win goes as a JSON bool here, unlike the daily dungeon and tower battle-over calls,
        // which send 1 or 0.
        keyVals.Add("win", win);
        keyVals.Add("usingUnits", units);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "battleOver", processedCallback);
    }

    public void SendMSG_draftDungeonClaimReward(int week, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.claimFloorReward");
        keyVals.Add("week", week);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "claimFloorReward", processedCallback);
    }

    public void SendMSG_draftDungeonClaimWeeklyReward(int week, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.claimWeeklyReward");
        keyVals.Add("week", week);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "claimWeeklyReward", processedCallback);
    }

    public void SendMSG_draftDungeonReset(int week, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // resetDungeon and startOver send the same week-only shape under different commands.
        keyVals.Add("cmd", "dungeon.resetDungeon");
        keyVals.Add("week", week);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "resetDungeon", processedCallback);
    }

    public void SendMSG_draftDungeonStartOver(int week, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.startOver");
        keyVals.Add("week", week);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "startOver", processedCallback);
    }

    public void SendMSG_draftDungeonGetInfo(int week, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.getDungeonInfo");
        keyVals.Add("week", week);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getDungeonInfo", processedCallback);
    }

    public void SendMSG_draftDungeonNewWeek(int week, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.getNewDungeonInfo");
        keyVals.Add("week", week);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getNewDungeonInfo", processedCallback);
    }

    public void SendMSG_draftDungeonSetEndTime(int week, int seconds, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "dungeon.setEndTime");
        keyVals.Add("week", week);
        // The seconds value goes under leftSecs.
        keyVals.Add("leftSecs", seconds);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "setEndTime", processedCallback);
    }

    //used dice roll item server calls
    public void SendMSG_eventRollHeroDie(int dieType, int heroSlot, int[] currentHeroes, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.diceRollHero");
        // The die type is sent as usedItemID, the slot being rolled as slot, and the current
        // selection as selectedUnitIDs.
        keyVals.Add("usedItemID", dieType);
        keyVals.Add("slot", heroSlot);
        keyVals.Add("selectedUnitIDs", currentHeroes);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "diceRollHero", processedCallback);
    }

    public void SendMSG_eventClearRolledHeroes(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Clears every rolled slot; the variant below clears one slot by index.
        keyVals.Add("cmd", "event.clearRolledHeroes");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "clearRolledHeroes", processedCallback);
    }

    public void SendMSG_eventClearRolledHeroSlot(int slot, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.clearRolledHeroSlot");
        keyVals.Add("slot", slot);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "clearRolledHeroSlot", processedCallback);
    }
    #endregion

    #region gear
    public void SendMSG_upgradeGearItem(int unitID, string upgradeID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Sends the unit id with the string id of the gear upgrade to apply.
        keyVals.Add("cmd", "gear.upgradeGear");
        keyVals.Add("unitID", unitID);
        keyVals.Add("upgradeID", upgradeID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "upgradeGear", processedCallback);
    }

    #endregion

    #region generic

    /// <summary>
    /// Serializes request dictionaries with Json.NET's default settings plus indented output.
    /// BoolConverter and StringEnumConverter are not used here, so bools go as true or false and
    /// enums as numbers unless the caller converts them first, as several senders do.
    /// </summary>
    private string GenerateSendJson(Dictionary<string, object> keyVals)
    {
        return JsonConvert.SerializeObject(keyVals, Formatting.Indented);
    }

    /// <summary>
    /// Reads JSON booleans that arrive as 1 or true, and writes bools as 1 or 0.
    /// WWWResponseReceived installs it only for parsing responses.
    /// </summary>
    public class BoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing gives the server 1 or 0 rather than true or false.
            writer.WriteValue((bool)value == true ? 1 : 0);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Accepts 1, or true in any letter case; any other value, including 0, false or yes,
            // reads as false.
            return reader.Value.ToString() == "1" || reader.Value.ToString().ToLower() == "true";
        }

        /// <summary>
        /// Matches plain bool members only; a nullable bool is a different type and is left to the
        /// default handling.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }
    }

    /// <summary>
    /// Turns a finished request into a ServerObj_Response. The body is decrypted when the reply has
    /// an ivBase64 header, empty arrays are rewritten to null, and the text is parsed with
    /// BoolConverter and StringEnumConverter. A parse failure gives both callbacks null and may
    /// show a disconnect popup. An unsuccessful response goes only to the raw callback if there is
    /// one, otherwise to processedCallback plus an optional popup. Only successful responses reach
    /// m_serverResponder.
    /// </summary>
    private void WWWResponseReceived(UnityWebRequest www, string source, Action<string> callback = null, Action<ServerObj_Response> processedCallback = null, bool showPopupOnError = true)
    {
        // Reset on every reply, successful or not.
        callTimer = -1;
        string responseString = DownloadHandlerBuffer.GetContent(www);
        if (!string.IsNullOrEmpty(responseString))
        {
            // Decryption depends only on this header, so an encrypted reply is handled even when
            // useEncryption is false for requests.
            string iv_base64 = www.GetResponseHeader("ivBase64");
            if (iv_base64 != null)
            {
                try
                {
                    responseString = BouncyCastleDecrypt(responseString, iv_base64);
                }
                catch (Exception e)
                {
                    // On a decryption error the body is dropped, so parsing below fails and the
                    // request follows the parse-failure path.
                    Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not decrypt " + source + ": " + responseString + "\nerror: " + e);
                    responseString = null;
                }
            }

            // Do replace after decryption since [] not valid base64
            if (!string.IsNullOrEmpty(responseString))
            {
                // The replacement is textual: every [] in the text becomes null, including one
                // inside a string value. Example: {"items":[]} becomes {"items":null}, and
                // NullValueHandling.Ignore then leaves that member at its default.
                responseString = responseString.Replace("[]", "null");
            }
        }

        // The converters apply only to this parse; requests are serialized without them.
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.Converters.Add(new BoolConverter());
        settings.Converters.Add(new StringEnumConverter());
        // Null values in the reply are skipped, so members keep their defaults instead of being
        // set to null.
        settings.NullValueHandling = NullValueHandling.Ignore;

        ServerObj_Response response = null;
        try
        {
            // An empty or null body either throws during parsing or yields null, which makes the
            // rawJson assignment throw; both cases end in the catch below.
            response = JsonConvert.DeserializeObject<ServerObj_Response>(responseString, settings);
            response.rawJson = responseString;
        }
        catch (Exception e)
        {
            if (string.IsNullOrEmpty(responseString))
            {
                Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not parse " + source + ": (null)" + "\nerror: " + e);
            }
            else
            {
                Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not parse " + source + ": " + (string.IsNullOrEmpty(responseString.Trim()) ? "(null)" : responseString) + "\nerror: " + e);
            }

            // The popup offers a restart, and the callbacks below are still called, unlike the
            // transport-failure path in SendWWWMessageEnum.
            if (showPopupOnError)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Issue, ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected, () =>
                {
                    StartSceneManager.RestartGame();
                });
            }

            // The raw callback and processedCallback are both called here, each with null.
            if (callback != null)
            {
                callback(null);
            }

            if (processedCallback != null)
            {
                processedCallback(null);
            }

            return;
        }

        if (response != null && response.success)
        {
            // Successful replies are only logged here; processing continues after this branch.
            Debug.Log("<color=green>[SERVER MANAGER]<-- </color> response " + source + ": " + responseString + " err: " + www.error);

        }
        else
        {
            // A raw callback takes over failure handling entirely: it receives the response text,
            // and both processedCallback and the popup are skipped.
            if (callback != null)
            {
                callback(responseString);
            }
            else
            {
                // Without a raw callback, processedCallback receives the parsed response with
                // success false, so its fields may still hold server error details.
                Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> response " + source + ": " + responseString + " err: " + www.error);
                if (processedCallback != null)
                    processedCallback(response);

                if (showPopupOnError)
                {
                    PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Disconnected, ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected, () =>
                    {
                        StartSceneManager.RestartGame();
                    });
                }
            }

            return;
        }

        // Successful replies go to m_serverResponder together with both callbacks, and calling
        // those callbacks is left to it.
        m_serverResponder.ProcessWWWResponse(source, responseString, response, callback, processedCallback);
    }

    #endregion

    /// <summary>
    /// Restarts the game when the time between losing focus and this refresh reaches the reload
    /// threshold. The threshold is read from GSProperties on each call: the battle value while
    /// BattleManager.Instance() returns an object, the village value otherwise. Example: with a
    /// threshold of 600 and an absence of 650 in DBTimeHelper units, the game restarts. Nothing
    /// happens until focus has been lost at least once.
    /// </summary>
    private void OnServerTimeUpdated()
    {
        if (this.m_LostFocusTimestamp.HasValue)
        {
            long currentTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
            // Both timestamps come from DBTimeHelper, so the difference is in that helper's units,
            // and the thresholds are compared against it directly.
            long timeAway = currentTimestamp - this.m_LostFocusTimestamp.Value;

            // Read on every check, so a changed property takes effect at the next refocus.
            long secondsBeforeReloadOutsideBattle = GSProperties.ByIdAsInt("game reload time in village");
            if (BattleManager.Instance() != null)
            {
                secondsBeforeReloadOutsideBattle = GSProperties.ByIdAsInt("game reload time in battle");
            }

            // Reaching the threshold exactly also restarts the game.
            if (timeAway >= secondsBeforeReloadOutsideBattle)
            {
                Debug.Log("Resetting game due to time away");
                StartSceneManager.RestartGame();
            }
        }
    }

    /// <summary>
    /// Coroutine that looks up the device's country from a public IP geolocation service. A network
    /// or HTTP error still sets m_CountryCodeSet so that waiting code can continue. A reply with
    /// status success stores the country code on the current user, saves the raw reply in
    /// PlayerPrefs, and initialises AdManager. A reply with any other status leaves
    /// m_CountryCodeSet unchanged and skips the ad setup.
    /// </summary>
    public IEnumerator CheckCountry()
    {
        // The using block disposes the request after the coroutine resumes and either branch
        // finishes.
        using (UnityWebRequest www = UnityWebRequest.Get("http://ip-api.com/json"))
        {
            yield return www.SendWebRequest();

            // Both transport failures and HTTP error statuses take this branch.
            if (www.isNetworkError || www.isHttpError)
            {
                // Setting this as true anyway in order to avoid locking up the game if there's any issue with this server call.
                m_CountryCodeSet = true;
                Debug.Log("error getting country code: " + www.error);
            }
            else
            {
                // The reply is parsed into a generic dictionary, and status and countryCode are
                // then read by key as strings.
                var results = JsonConvert.DeserializeObject<Dictionary<string, object>>(www.downloadHandler.text);
                if ((string)results["status"] == "success")
                {
                    // Written onto the current user, so BlitzHelper.currentUser must exist by the
                    // time the reply arrives.
                    BlitzHelper.currentUser.countryCode = (string)results["countryCode"];

                    // Save the user's location in Player Prefs to be used in analytics event tracking.
                    PlayerPrefs.SetString("ecganalytics_geo", www.downloadHandler.text);

                    Debug.Log("[ServerManager] country code: " + results["countryCode"]);
                    //App ID LIVE version
                    m_CountryCodeSet = true;

                    //Banner
                    string appId = string.Empty;
                    string bannerId = string.Empty;
                    string testBannerId = string.Empty;

                    //Interstitial
                    string interstitialId = string.Empty;

                    appId = "ca-app-pub-XXXXXXXXXXXXXXXX~XXXXXXXXXX";
                    interstitialId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";


                    // This path passes an app id and an interstitial id with both banner ids
                    // empty, then sets up rewarded video; InitAdManager below does the same
                    // without the lookup.
                    Singleton<AdManager>.Instance.Init(appId, bannerId, testBannerId, interstitialId);
                    Singleton<AdManager>.Instance.InitRewardedVideo();
                }
            }
        }
    }

    /// <summary>
    /// Initialises AdManager directly, without the country lookup; the banner ids stay empty, and
    /// rewarded video is set up after Init.
    /// </summary>
    public void InitAdManager()
    {
        //Banner
        string appId = string.Empty;
        string bannerId = string.Empty;
        string testBannerId = string.Empty;

        //Interstitial
        string interstitialId = string.Empty;

        appId = "ca-app-pub-XXXXXXXXXXXXXXXX~XXXXXXXXXX";
        interstitialId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

        Debug.Log("[ServerManager] initializing AdManager.");
        Singleton<AdManager>.Instance.Init(appId, bannerId, testBannerId, interstitialId);
        Singleton<AdManager>.Instance.InitRewardedVideo();
    }

    /// <summary>
    /// Creates a Guild from the info of the given guild
    /// </summary>
    /// <param name="guild"> the guild to create </param>
    /// <param name="processedCallback"> callback </param>
    public void SendMSG_GuildCreateOrJoin(Guild guild, Action<ServerObj_Response> processedCallback = null)
    {
        // Requires guild.guildInfo to be non-null. A null guild or an empty name logs an error and
        // sends nothing, and processedCallback is not called. Every guildInfo field listed is
        // sent, and the command is always guild.create.
        if (guild != null && !string.IsNullOrEmpty(guild.guildInfo.name))
        {
            Dictionary<string, object> keyVals = new Dictionary<string, object>();
            keyVals.Add("cmd", "guild.create");
            keyVals.Add("name", guild.guildInfo.name);
            keyVals.Add("guildType", guild.guildInfo.guildType);
            keyVals.Add("description", guild.guildInfo.description);
            keyVals.Add("language", guild.guildInfo.language);
            keyVals.Add("flag", guild.guildInfo.flag);
            keyVals.Add("flagColour", guild.guildInfo.flagColour);
            keyVals.Add("minPlayerLevel", guild.guildInfo.minPlayerLevel);
            keyVals.Add("titanID", guild.guildInfo.guildTitanID);
            string sendString = GenerateSendJson(keyVals);
            SendHTTPMessage("json", sendString, "guildCreate", processedCallback);
        }
        else
        {
            Debug.LogError("Error creating or joining guild, the guild object or name passed in is null!");
        }
    }

    /// <summary>
    /// Get the Guilds info from the server
    /// </summary>
    /// <param name="logs"> true to get info regarding guild logs </param>
    /// <param name="members"> true to get guild members info</param>
    /// <param name="chat"> true to get the guild chats info</param>
    /// <param name="gifts"> true to get the guild gifts info </param>
    public void SendMSG_GuildGetInfo(bool logs, bool members, bool chat, bool gifts, bool devMessage, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.getGuildInfo");
        keyVals.Add("getActivityLog", logs);
        keyVals.Add("getMembers", members);
        keyVals.Add("getChat", chat);
        keyVals.Add("getGifts", gifts);
        keyVals.Add("getDeveloperMessages", devMessage);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.getGuildInfo", processedCallback);
    }

    public void SendMSG_ShareEvent(string message, string loc, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.shareActivity");
        keyVals.Add("messageParam", message); // Deprecated
        keyVals.Add("messageLoc", loc);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.shareActivity", processedCallback);
    }

    public void SendMsg_TeamShareRaid(Int32 dmg, string sharedUsername, Character.StrippedDownCharacter[] characters, Action<ServerObj_Response> processedCallback = null)
    {
        // The username is passed through GuildChatObject.GetSafeName before it is sent as
        // memberId.
        sharedUsername = GuildChatObject.GetSafeName(sharedUsername);

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.shareRaidTeam");
        keyVals.Add("totalDamage", dmg);
        // The raid's total damage and the array of stripped-down characters are sent alongside the
        // cleaned name.
        keyVals.Add("memberId", sharedUsername);
        keyVals.Add("characters", characters);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.shareRaidTeam", processedCallback);
    }

    public void SendMSG_GuildGetActivityLogs(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.getActivityLog");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.getActivityLog", processedCallback);
    }

    /// <summary>
    /// Gets the info about the guild a player is attempting to join before the player joins
    /// </summary>
    /// <param name="guildID"> the id of the guild to get the info of </param>
    /// <param name="members"> if true, will want members too because this is done on the join screen</param>
    public void SendMSG_GuildGetOtherGuildInfo(int guildID, bool members, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.getOtherGuildInfo");
        keyVals.Add("guildID", guildID);
        // getMembers goes as a JSON bool, like the flags of SendMSG_GuildGetInfo.
        keyVals.Add("getMembers", members);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.getOtherGuildInfo", processedCallback);
    }

    public void SendMSG_GuildJoinOpenGuild(int guildID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.joinOpenGuild");
        keyVals.Add("guildID", guildID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.joinOpenGuild", processedCallback);
    }

    public void SendMSG_GuildKickUser(int userID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.kickUser");
        keyVals.Add("userID", userID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.kickUser", processedCallback);
    }

    public void SendMSG_GuildLeave(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.leave");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.leave", processedCallback);
    }


    public void SendMSG_GuildJoinRequest(int guildID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.guildJoinRequest");
        keyVals.Add("guildID", guildID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.guildJoinRequest", processedCallback);
    }

    public void SendMSG_GuildAcceptJoinRequest(long requestID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.acceptJoinRequest");
        // Join requests are addressed by a long request id, while users are addressed by int ids
        // in the kick and rank calls.
        keyVals.Add("requestID", requestID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.acceptJoinRequest", processedCallback);
    }

    public void SendMSG_GuildRejectJoinRequest(long requestID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.rejectJoinRequest");
        keyVals.Add("requestID", requestID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.rejectJoinRequest", processedCallback);
    }

    public void SendMSG_GuildAdjustRank(int userID, int rank, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.adjustRank");
        keyVals.Add("userID", userID);
        // The target rank goes under newRank.
        keyVals.Add("newRank", rank);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.adjustRank", processedCallback);
    }

    public void SendMSG_GuildUnlockTitan(int ID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.unlockTitan");
        keyVals.Add("titanID", ID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.unlockTitan", processedCallback);
    }

    /// <summary>
    /// Browses the list of guilds
    /// </summary>
    /// <param name="processedCallback"> callback </param>
    public void SendMSG_GuildBrowse(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild_list.browse");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild_list.browse", processedCallback);
    }

    public void SendMSG_GuildEdit(Guild guild, Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the fields that differ from BlitzHelper.currentUser.guild, which must be
        // non-null. The name and flagColour are never sent by this method, and when nothing
        // differs the payload contains only the cmd.
        if (guild != null && !string.IsNullOrEmpty(guild.guildInfo.name))
        {
            Dictionary<string, object> keyVals = new Dictionary<string, object>();
            keyVals.Add("cmd", "guild.modifyGuildData");
            if (guild.guildInfo.guildType != BlitzHelper.currentUser.guild.guildInfo.guildType)
            {
                keyVals.Add("guildType", guild.guildInfo.guildType);
            }
            if (guild.guildInfo.description != BlitzHelper.currentUser.guild.guildInfo.description)
            {
                keyVals.Add("description", guild.guildInfo.description);
            }
            if (guild.guildInfo.language != BlitzHelper.currentUser.guild.guildInfo.language)
            {
                keyVals.Add("language", guild.guildInfo.language);
            }
            if (guild.guildInfo.flag != BlitzHelper.currentUser.guild.guildInfo.flag)
            {
                keyVals.Add("flag", guild.guildInfo.flag);
            }
            if (guild.guildInfo.minPlayerLevel != BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel)
            {
                keyVals.Add("minPlayerLevel", guild.guildInfo.minPlayerLevel);
            }
            if (guild.guildInfo.guildTitanID != BlitzHelper.currentUser.guild.guildInfo.guildTitanID)
            {
                keyVals.Add("titanID", guild.guildInfo.guildTitanID);
            }
            string sendString = GenerateSendJson(keyVals);
            Debug.LogWarning("[EDITGUILD TEST] string: " + sendString);
            SendHTTPMessage("json", sendString, "guildEdit", processedCallback);
        }
        else
        {
            Debug.LogError("Error Editing guild, the guild object or name passed in is null!");
        }
    }

    public void SendMSG_GuildSendChat(string message, Action<ServerObj_Response> processedCallback = null)
    {
        // A null or empty message sends nothing and does not call processedCallback.
        if (string.IsNullOrEmpty(message))
            return;

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild_chat.sendMsg");
        keyVals.Add("msg", message);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild_chat.sendMsg", processedCallback);
    }

    public void SendMSG_GuildGetLatestChat(int lastID, int guildID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild_chat.getMsgs");
        // Sends the id of the last message the caller holds together with the guild id.
        keyVals.Add("lastMsgID", lastID);
        keyVals.Add("guildID", guildID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild_chat.getMsgs", processedCallback);
    }


    /// <summary>
    /// Searches for guilds based on name
    /// </summary>
    /// <param name="name"> the search input to search for guilds </param>
    /// <param name="processedCallback"> callback </param>
    public void SendMSG_GuildSearch(string name, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild_list.search");
        // The search text goes under nameSearch as typed; unlike guild chat, there is no empty
        // check.
        keyVals.Add("nameSearch", name);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild_list.search", processedCallback);
    }

    public void SendMSG_GuildOpenChest(int titanExp, int titanID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.openChest");
        keyVals.Add("titanID", titanID);
        // Sends the titan id together with the titan experience value the caller supplies.
        keyVals.Add("titanExp", titanExp);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.openChest", processedCallback);
    }

    public void SendMSG_TransferLeadership(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "guild.transferLeadership");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "guild.transferLeadership", processedCallback);
    }

    #region tournament event

    public void SendMSG_GetTournamentEventInfo(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.getEventInfo");
        string sendString = GenerateSendJson(keyVals);
        // The reply goes through OnGetTournamentInfo first, which stores the tournament state
        // before the caller's callback runs.
        SendHTTPMessage("json", sendString, "tournament.getEventInfo", (ServerObj_Response resp) => { OnGetTournamentInfo(resp, processedCallback); });
    }

    /// <summary>
    /// Any non-null response replaces TournamentEvent.currentState with its tournamentEvent, even
    /// an unsuccessful response, which may carry none; a null response leaves the state unchanged.
    /// The callback then receives the response as it is.
    /// </summary>
    private void OnGetTournamentInfo(ServerObj_Response resp, Action<ServerObj_Response> processedCallback)
    {
        if (resp != null)
        {
            TournamentEvent.currentState = resp.tournamentEvent;
        }
        if (processedCallback != null)
        {
            processedCallback(resp);
        }
    }

    public void SendMSG_GetPersonalLeaderboard(int startIndex, int endIndex, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.getPersonalLeaderboard");
        // startIndex and endIndex give the range of the personal board to fetch; the guild board
        // below takes the same pair.
        keyVals.Add("startIndex", startIndex);
        keyVals.Add("endIndex", endIndex);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.getPersonalLeaderboard", processedCallback);
    }

    public void SendMSG_GetGuildLeaderboard(int startIndex, int endIndex, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.getGuildLeaderboard");
        keyVals.Add("startIndex", startIndex);
        keyVals.Add("endIndex", endIndex);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.getGuildLeaderboard", processedCallback);
    }


    #endregion

    /// <summary>
    /// ///// NEW SERVER CALLS TO GET CC3.5.0 WORKING!!!! *LEGACY*
    /// </summary>

    #region event

    public void SendMSG_GetEventPlayerLeaderboardAtUserRange(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // The event leaderboard queries below send the event id as a string; the plain variants
        // add a startIndex, and the guild-points query adds a numeric guild id.
        keyVals.Add("cmd", "event.getLeaderboardInUserRange");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getLeaderboardInUserRange", processedCallback);
    }

    public void SendMSG_GetEventGuildLeaderboardAtUserRange(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getLeaderboardGuildInUserRange");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getLeaderboardGuildInUserRange", processedCallback);
    }

    public void SendMSG_GetEventPlayerLeaderboard(string eventID, int startIndex, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getLeaderboard");
        keyVals.Add("eventID", eventID);
        keyVals.Add("startIndex", startIndex);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getLeaderboard", processedCallback);
    }

    public void SendMSG_GetEventGuildLeaderboard(string eventID, int startIndex, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getLeaderboardGuild");
        keyVals.Add("eventID", eventID);
        keyVals.Add("startIndex", startIndex);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getLeaderboardGuild", processedCallback);
    }

    public void SendMSG_GetEventPointsForGuildUsers(string eventID, int guildID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getGuildUserPoints");
        keyVals.Add("eventID", eventID);
        keyVals.Add("guildID", guildID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getGuildUserPoints", processedCallback);
    }

    public void SendMSG_TournamentCollectPersonalReward(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Personal and guild tournament reward collection send only the command.
        keyVals.Add("cmd", "tournament.collectPersonalReward");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.collectPersonalReward", processedCallback);
    }

    public void SendMSG_TournamentCollectGuildReward(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.collectGuildReward");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.collectGuildReward", processedCallback);
    }

    public void SendMSG_GetLeaderboardRanking(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getLeaderboardRanking");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getLeaderboardRanking", processedCallback);
    }

    public void SendMSG_GetLeaderboardUserAndGuildPoints(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.getLeaderboardPointsAndRank");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.getLeaderboardPointsAndRank", processedCallback);
    }

    public void SendMSG_CollectPersonalLeaderboardReward(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.collectPersonalLeaderboardReward");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.collectPersonalLeaderboardReward", processedCallback);
    }

    public void SendMSG_CollectGuildLeaderboardReward(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "event.collectGuildLeaderboardReward");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "event.collectGuildLeaderboardReward", processedCallback);
    }

    #endregion

    #region tournament event

    public void SendMSG_tournamentGetOpponent(Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.getOpponent");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.getOpponent", processedCallback);
    }

    public void SendMSG_tournamentStartMatch(int opponentID, List<int> defenderIDs, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.startMatch");
        keyVals.Add("opponentID", opponentID);
        // The defender ids go as a JSON array alongside the opponent id.
        keyVals.Add("defenderIDs", defenderIDs);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.startMatch", processedCallback);
    }

    public void SendMSG_tournamentEndMatch(int opponentID, bool won, int kills, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tournament.endMatch");
        keyVals.Add("opponentID", opponentID);
        // won goes as a JSON bool and kills as an int.
        keyVals.Add("won", won);
        keyVals.Add("kills", kills);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tournament.endMatch", processedCallback);
    }

    #endregion

    #region raid event

    public void SendMSG_GetRaidEventData(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Raid event calls use the default flags, so a failure shows the restart popup; each one
        // carries the event id string.
        keyVals.Add("cmd", "raidevent.getEventData");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.getEventData", processedCallback);
    }

    public void SendMSG_GetRaidEventTeams(string eventID, Action<ServerObj_Response> processCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.getGuildTeams");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.getGuildTeams", processCallback);
    }

    public void SendMSG_GetRaidEventBoost(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.getGuildBoost");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.getGuildBoost", processedCallback);
    }

    public void SendMSG_UseRaidEventBoostItem(string eventID, int itemID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.useBoostItem");
        keyVals.Add("eventID", eventID);
        keyVals.Add("itemID", itemID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.useBoostItem", processedCallback);
    }

    public void SendMSG_UpdateRaidEventTeam(string eventID, int[] unitIDs, GSRaidEventPhase.TitanPhase phase, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.updateUserTeam");
        keyVals.Add("eventID", eventID);
        keyVals.Add("unitIDs", unitIDs);
        // The phase goes as its enum name text, unlike the int casts used for the borrow and user
        // types.
        keyVals.Add("phase", phase.ToString());
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.updateUserTeam", processedCallback);
    }

    public void SendMSG_GetRaidEventVotes(string eventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.getVotes");
        keyVals.Add("eventID", eventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.getVotes", processedCallback);
    }

    public void SendMSG_RaidEventCastVote(string eventID, GSRaidEventPhase.TitanPhase phase, int votedForUserID, int vote, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.castVote");
        keyVals.Add("eventID", eventID);
        // Votes carry the phase name, the id of the user voted for, and the vote value as an int.
        keyVals.Add("phase", phase.ToString());
        keyVals.Add("votedForUserID", votedForUserID);
        keyVals.Add("vote", vote);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.castVote", processedCallback);
    }

    public void SendMSG_RaidEventSkipTeam(string eventID, GSRaidEventPhase.TitanPhase phase, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "raidevent.skipTeam");
        keyVals.Add("eventID", eventID);
        keyVals.Add("phase", phase.ToString());
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "raidevent.skipTeam", processedCallback);
    }
    #endregion

    #region VIP

    public void SendMSG_CollectVipReward(string rewardID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // VIP calls use the default flags and pass the callback straight through.
        keyVals.Add("cmd", "vip.collectReward");
        keyVals.Add("rewardID", rewardID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "vip.collectReward", processedCallback);
    }

    public void SendMSG_GiveFreeVipPoints(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "vip.giveFreePoints");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "vip.giveFreePoints", processedCallback);
    }

    public void SendMSG_GiveVipPoints(int points, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "vip.givePoints");
        keyVals.Add("points", points);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "vip.givePoints", processedCallback);
    }

    public void SendMSG_ResetVipRewards(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "vip.resetRewards");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "vip.resetRewards", processedCallback);
    }

    public void SendMSG_ResetFreeVipPoints(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "vip.resetFreePoints");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "vip.resetFreePoints", processedCallback);
    }

    #endregion

    #region daily dungeon

    public void SendMSG_DailyDungeonGetProgress(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Daily dungeon calls identify dungeons by string id, and floors and battles by index.
        keyVals.Add("cmd", "daily_dungeon.getProgress");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "daily_dungeon.getProgress", processedCallback);
    }

    public void SendMSG_DailyDungeonCollectRewards(string dungeonID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "daily_dungeon.claimFloorReward");
        keyVals.Add("dungeonID", dungeonID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "daily_dungeon.claimFloorReward", processedCallback);
    }

    public void SendMSG_DailyDungeonBattleStart(string dungeonID, int floorIndex, int battleIndex, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "daily_dungeon.battleStart");
        keyVals.Add("dungeonID", dungeonID);
        keyVals.Add("floorIndex", floorIndex);
        keyVals.Add("battleIndex", battleIndex);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "daily_dungeon.battleStart", processedCallback);
    }

    public void SendMSG_DailyDungeonBattleOver(string dungeonID, int floorIndex, int battleIndex, bool win, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "daily_dungeon.battleOver");
        keyVals.Add("dungeonID", dungeonID);
        keyVals.Add("floorIndex", floorIndex);
        keyVals.Add("battleIndex", battleIndex);
        // win goes as 1 or 0.
        keyVals.Add("win", win ? 1 : 0);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "daily_dungeon.battleOver", processedCallback);
    }

    #endregion

    #region tower

    public void SendMSG_TowerGetProgress(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tower.getProgress");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tower.getProgress", processedCallback);
    }

    public void SendMSG_TowerResetStrikes(int monthID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Strikes are cleared for the given monthID.
        keyVals.Add("cmd", "tower.clearStrikes");
        keyVals.Add("monthID", monthID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tower.clearStrikes", processedCallback);
    }

    public void SendMsg_TeamShareTower(Int32 floorNumber, Character.StrippedDownCharacter[] characters, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tower.shareTowerTeam");
        keyVals.Add("floorIndex", floorNumber);
        // floorNumber goes under floorIndex together with the shared team's characters.
        keyVals.Add("characters", characters);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tower.shareTowerTeam", processedCallback);
    }

    public void SendMSG_TowerBattleStart(int monthID, int floorIndex, List<int> unitIDs, Dictionary<int, int> borrowedUnitIDs, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tower.battleStart");
        keyVals.Add("monthID", monthID);
        keyVals.Add("floorIndex", floorIndex);
        keyVals.Add("unitIDs", unitIDs);
        // The borrowed-unit map becomes a JSON object with its keys written as strings.
        keyVals.Add("borrowedUnitIDs", borrowedUnitIDs);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tower.battleStart", processedCallback);
    }

    public void SendMSG_TowerBattleOver(int floorIndex, bool win, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "tower.battleOver");
        keyVals.Add("floorIndex", floorIndex);
        // win goes as 1 or 0, as in the daily dungeon call.
        keyVals.Add("win", win ? 1 : 0);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "tower.battleOver", processedCallback);
    }

    #endregion

    #region Unit Sharing

    public void SendMSG_GetBorrowedUnitData(BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.getBorrowedUnits");
        // Both enums are cast to int, so the server receives their numeric values; reordering
        // either enum changes what is sent.
        keyVals.Add("borrowType", (int)borrowType);
        keyVals.Add("userType", (int)userType);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.getBorrowedUnits", processedCallback);
    }

    public void SendMSG_GetGuildSharedUnits(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.getGuildSharedUnits");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.getGuildSharedUnits", processedCallback);
    }

    public void SendMSG_RequestUnit(BorrowedUnitData.UserType userType, CharacterRestriction restriction ,Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.requestUnit");
        keyVals.Add("userType", (int)userType);
        // restriction is serialized by Json.NET from its members, while userType goes as an int.
        keyVals.Add("restriction", restriction);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.requestUnit", processedCallback);
    }

    public void SendMSG_GetFriendSharedUnits(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.getFriendSharedUnits");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.getFriendSharedUnits", processedCallback);
    }

    public void SendMSG_ShareUnit(int unitID, BorrowedUnitData.UserType userType, int slot, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // slot selects which sharing slot the unit fills; userType is cast to int as in the other
        // borrowing calls.
        keyVals.Add("cmd", "unit_borrowing.shareUnit");
        keyVals.Add("unitID", unitID);
        keyVals.Add("userType", (int)userType);
        keyVals.Add("slot", slot);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.shareUnit", processedCallback);
    }

    public void SendMSG_BatchShareUnits(BorrowedUnitData.UserType userType, BatchSharedUnit[] units, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.batchShareUnits");
        keyVals.Add("userType", (int)userType);
        // units becomes a JSON array of BatchSharedUnit objects.
        keyVals.Add("units", units);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.batchShareUnits", processedCallback);
    }

    public void SendMSG_GetFriendRequestedUnits(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.getFriendRequestedUnits");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.getFriendRequestedUnits", processedCallback);
    }

    public void SendMSG_GetGuildRequestedUnits(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.getGuildRequestedUnits");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.getGuildRequestedUnits", processedCallback);
    }

    public void SendMSG_RefreshBorrowedUnit(int borrowedUserID, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "unit_borrowing.refreshBorrowedUnit");
        // Identifies the borrowed unit by its owner's user id together with the int-cast borrow
        // and user types.
        keyVals.Add("borrowedUserID", borrowedUserID);
        keyVals.Add("borrowType", (int)borrowType);
        keyVals.Add("userType", (int)userType);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "unit_borrowing.refreshBorrowedUnit", processedCallback);
    }

    public void SendMSG_DevResetBorrowedUnitTimestamp(BorrowedUnitData borrowedUnitData, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    public void SendMSG_DevBorrowUnit(SharedUnit unit, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    #endregion

    #region Shop System

    public void SendMSG_GetShop(string shopID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "shop.getShop");
        keyVals.Add("shopID", shopID);
        string sendString = GenerateSendJson(keyVals);
        // The source label is the shop id with the operation appended; for example, a shop id
        // arena gives arena.getShop.
        SendHTTPMessage("json", sendString, shopID + ".getShop", processedCallback);
    }

    public void SendMSG_PurchaseShopRefresh(string shopID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "shop.purchaseRefresh");
        keyVals.Add("shopID", shopID);
        string sendString = GenerateSendJson(keyVals);
        // The refresh labels follow the same pattern of shop id plus operation.
        SendHTTPMessage("json", sendString, shopID + ".purchaseRefresh", processedCallback);
    }

    public void SendMSG_FreeShopRefresh(string shopID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "shop.freeRefresh");
        keyVals.Add("shopID", shopID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, shopID + ".freeRefresh", processedCallback);
    }

    public void SendMSG_PurchaseShopItem(string shopItemID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "shop.purchaseItem");
        keyVals.Add("shopItemID", shopItemID);
        string sendString = GenerateSendJson(keyVals);
        // The shop id for the label is looked up in the static shop-item data, so shopItemID must
        // be known to GSStaticData<GSShopItem> when this is called.
        string shopID = GSStaticData<GSShopItem>.ByID(shopItemID).ShopID;
        SendHTTPMessage("json", sendString, shopID + ".purchaseItem", processedCallback);
    }

    public void SendMSG_DevResetShopRefreshTime(string shopID, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    public void SendMSG_DevResetShopPurchases(string shopID, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    public void SendMSG_DevCreateShop(string shopID, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    #endregion


    #region Buddy System

    public void SendMSG_GetFriends(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Buddy calls use the default flags and identify friends by int user id.
        keyVals.Add("cmd", "buddy.getFriends");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.getFriends", processedCallback);
    }

    public void SendMSG_CollectFriendCoin(int friendUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.collectFriendCoin");
        keyVals.Add("friendUserID", friendUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.collectFriendCoin", processedCallback);
    }

    public void SendMSG_CollectAllFriendCoins(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.collectAllFriendCoins");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.collectAllFriendCoins", processedCallback);
    }

    public void SendMSG_SendFriendCoin(int friendUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.sendFriendCoin");
        keyVals.Add("friendUserID", friendUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.sendFriendCoin", processedCallback);
    }

    public void SendMSG_SendAllFriendCoins(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.sendAllFriendCoins");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.sendAllFriendCoins", processedCallback);
    }

    public void SendMSG_GetFriendRequests(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.getFriendRequests");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.getFriendRequests", processedCallback);
    }

    public void SendMSG_SendFriendRequest(int friendUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.sendFriendRequest");
        keyVals.Add("friendUserID", friendUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.sendFriendRequest", processedCallback);
    }

    public void SendMSG_AcceptFriendRequest(int friendUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.acceptFriendRequest");
        keyVals.Add("friendUserID", friendUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.acceptFriendRequest", processedCallback);
    }

    public void SendMSG_RejectFriendRequest(int friendUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.rejectFriendRequest");
        keyVals.Add("friendUserID", friendUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.rejectFriendRequest", processedCallback);
    }

    public void SendMSG_RejectAllFriendRequests(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.rejectAllFriendRequests");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.rejectAllFriendRequests", processedCallback);
    }

    public void SendMSG_RemoveFriend(int friendUserID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.removeFriend");
        keyVals.Add("friendUserID", friendUserID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.removeFriend", processedCallback);
    }

    public void SendMSG_SearchFriends(int userID, string username, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.searchForFriends");
        // Sends both an id and a name; which of them the caller fills is up to the caller.
        keyVals.Add("friendUserID", userID);
        keyVals.Add("friendUserName", username);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.searchForFriends", processedCallback);
    }

    public void SendMSG_GetRecommendedFriends(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.getRecommendedFriends");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.getRecommendedFriends", processedCallback);
    }

    public void SendMSG_GetFriendshipData(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "buddy.getFriendshipData");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "buddy.getFriendshipData", processedCallback);
    }
    #endregion

    #region Talents
    public void SendMSG_BuyTalentPoint(int unitID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // Talent calls address the unit by id; talentGroup selects which group to upgrade.
        keyVals.Add("cmd", "talent.buyTalentPoint");
        keyVals.Add("unitID", unitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "talent.buyTalentPoint", processedCallback);
    }

    public void SendMSG_UpgradeTalent(int unitID, string talentGroup, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "talent.upgradeTalent");
        keyVals.Add("unitID", unitID);
        keyVals.Add("talentGroup", talentGroup);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "talent.upgradeTalent", processedCallback);
    }

    public void SendMSG_RefundTalents(int unitID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "talent.refundTalents");
        keyVals.Add("unitID", unitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "talent.refundTalents", processedCallback);
    }

    public void SendMSG_DevResetTalents(int unitID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "talent.devResetTalents");
        keyVals.Add("unitID", unitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "talent.devResetTalents", processedCallback);
    }
    #endregion

    #region Ad

    public void SendMSG_CDM(string a, string b, string c)
    {
        // The command name is cdm. followed by a, while b and c are sent under the keys a and b.
        // Indicator and popups are both off and there is no callback.
        string cmd = string.Format("cdm.{0}", a);

        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", cmd);
        keyVals.Add("a", b);
        keyVals.Add("b", c);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, cmd, null, /* showSmallLoad */ false, /* showPopupOnError */ false);
    }

    public void SendMSG_GetAdUnits(Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // The watch and double-quick-loot calls below each send an adUnitID string with the
        // default flags.
        keyVals.Add("cmd", "ads.getAdUnits");
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "ads.getAdUnits", processedCallback);
    }

    public void SendMSG_WatchAdUnit(string adUnitID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "ads.watchAd");
        keyVals.Add("adUnitID", adUnitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "ads.watchAd", processedCallback);
    }

    public void SendMSG_DoubleLastQuickLoot(string adUnitID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "ads.doubleQuickLoot");
        keyVals.Add("adUnitID", adUnitID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "ads.doubleQuickLoot", processedCallback);
    }

    public void SendMSG_DevResetAdsWatched(string adUnitID, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    public void SendMSG_DevResetAdsRefreshTimestamp(string adUnitID, Action<ServerObj_Response> processedCallback)
    {
        if (processedCallback != null)
        {
            processedCallback(null);
        }
    }

    #endregion

    #region economy_event

    public void SendMSG_DevAdvanceGiftPackageDay(string giftPackageID, Action<ServerObj_Response> processedCallback)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "gift_package.devAdvanceOneDay");
        // Sends the gift package id under the gift_package.devAdvanceOneDay command.
        keyVals.Add("giftPackageID", giftPackageID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "gift_package.devAdvanceOneDay", processedCallback);
    }

    #endregion
    #region Schedule system

    /// <summary>
    /// Gets personal event schedule times
    /// </summary>
    public void SendMSG_GetPersonalEventSchedule(string personalEventID, Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "village.getPersonalEventSchedule");
        keyVals.Add("personalEventID", personalEventID);
        string sendString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", sendString, "getPersonalEvents", processedCallback);
    }
    #endregion
}
