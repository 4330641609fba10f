/*
 * Collects log entries into a static queue of string dictionaries and posts the whole queue as one
 * JSON form field to a remote endpoint. A persistent component subscribes to Unity's log callback,
 * maps each log type to a numeric level and queues it through log2. Update flushes every two
 * unscaled seconds, and OnDisable flushes once more. log2 drops everything until init has set
 * enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

public class ELog : MonoBehaviour
{
	static string device = string.Empty;
	/// <summary>
	/// Gates log2 and is set only by init.
	/// </summary>
	static bool enabled = false;
	/// <summary>
	/// Makes init run once, so a later call with a different URL is ignored.
	/// </summary>
	static bool hasInit = false;
	public static string LogURL 
	{
		get
		{
			return logURL;
		}
	}
	public static string UUID 
	{
		get
		{
			return guid;
		}
	}

	void Awake(){
		// Keeps the log hook and flush timer alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}

	void OnEnable () {
		Debug.Log("ExternalLoggerComponent -> OnEnable");
		Application.logMessageReceived += HandleLog;
	}

	void OnDisable () {
		Debug.Log("ExternalLoggerComponent -> OnDisable");
		Application.logMessageReceived -=HandleLog;

		sendData();
	}

	float timer = 0;
	void Update(){
		timer += Time.unscaledDeltaTime;
		// Unscaled time keeps flushing going even when Time.timeScale is zero.
		if(timer > 2){
			sendData();
			timer = 0;
		}
	}

	public static bool ElogsEnabled()
	{
		// With no user flag, an empty environment or "release" turns sending off.
		return (BlitzHelper.currentUser != null && BlitzHelper.currentUser.HasElogs) 
			|| (Settings.enviroment != string.Empty && Settings.enviroment != "release");
	}

	public void HandleLog(string logString, string stackTrace, LogType type) {
		// Log is 0, Assert -1, Error -2, Exception -3 and Warning -4, and any other type stays 0.
		// Timer entries use 1 and 2.
		int errorLogLevel = 0;
		switch(type){
			case LogType.Log:
				errorLogLevel = 0;
				break;
			case LogType.Assert:
				errorLogLevel = -1;
				break;
			case LogType.Error:
				errorLogLevel = -2;
				break;
			case LogType.Exception:
				errorLogLevel = -3;
				break;
			case LogType.Warning:
				errorLogLevel = -4;
				break;
		}
		ELog.log2(logString, errorLogLevel, stackTrace);

		if(type == LogType.Exception || type == LogType.Error || type == LogType.Assert){
			string logDesc = BlitzHelper.currentUser != null
				? Str.Build("User ID: ", BlitzHelper.currentUser.ID.ToString(), "\n", logString, "\n", stackTrace)
				: stackTrace;
			// For example, a 620-character description keeps its first 500 characters plus "...".
			if (logDesc.Length > 500)
			{
				logDesc = Str.Build(logDesc.Substring(0, 500), "...");
			}
			logDesc = logDesc.Replace(" (at", "\n");
			if(type == LogType.Exception){
                AnalyticsManager.Instance.DoException(logString, stackTrace);
			}
		}
	}

	
	static string logURL;
	static string guid;
	static Dictionary<string, object> commonData;
	static Dictionary<string, float> timers;
	/// <summary>
	/// Created lazily by the first log2 call, so sendData treats null as nothing to send.
	/// </summary>
	public static Queue<Dictionary<string, string>> msgQueue = null; 
	/// <summary>
	/// Before setUserID is called, appending null gives an empty userID field.
	/// </summary>
	static int? userID;
	public static void sendData()
	{
		if (msgQueue == null)
		{
			return;
		}

		if (msgQueue.Count <= 0)
		{
			return;
		}

		if(ElogsEnabled())
		{
			WWWForm form = new WWWForm();
			// The queue serializes as a JSON array of entries, and the request is not awaited.
			form.AddField("json", JsonConvert.SerializeObject(msgQueue));
			WWW w = new WWW("http://tools.logs.example/phpTools/elog_log2.php", form);
		}

		// When sending is off and the environment is empty, entries are kept and the queue keeps
		// growing until sending turns on.
		if(ElogsEnabled() || Settings.enviroment == "release")
		{
			msgQueue.Clear();
		}
	}

	public static void log2(string msg, int msgType = 0, string msg2 = "")
	{
		if(!enabled)
			return;
		Dictionary<string, string> d = new Dictionary<string, string>();
		d.Add("uuid", guid);
		d.Add("msg", msg);
		d.Add("msg2", msg2);
		d.Add("device", device);
		// Each entry gets a snapshot of the common data as it stood when the entry was logged.
		d.Add("common", JsonConvert.SerializeObject(commonData));
		d.Add("userID", string.Empty + userID);
		d.Add("msgType", string.Empty + msgType);
		d.Add("gameTime", string.Empty + Time.realtimeSinceStartup);
		d.Add("ver", Application.version + "-" + Settings.enviroment);
		d.Add("platform", Application.platform.ToString());
		if (msgQueue == null)
		{
			msgQueue = new Queue<Dictionary<string, string>>();
		}
		msgQueue.Enqueue(d);
	}

	public static void endTimer(string key)
	{
		if (timers == null)
		{
			log2("timer is null, could not end timer " + key, 2);
			return;
		}

		if (!timers.ContainsKey(key))
		{
			log2("timer key missing, could not end timer " + key, 2);
			return;
		}

		// The key is kept, so a start at 10.0 and an end at 12.5 logs 2.5, and a second endTimer
		// call measures from the same start again.
		float time = Time.realtimeSinceStartup - timers[key];
		log2("finished timer " + key + ": " + time, 1, string.Empty + time);
	}

	public static void startTimer(string key)
	{
		if (timers == null)
		{
			timers = new Dictionary<string, float>();
		}
		// Starting an existing key again overwrites its start time.
		timers[key] = Time.realtimeSinceStartup;
	}

	public static void tryAutoInit(string logURL)
	{
		if(enabled)
			return;

		if(!PlayerPrefs.HasKey("ELog"))
			return; //the player hasn't set this screen before via Debug Utils

		// A stored 0 means auto-init was turned off.
		if(PlayerPrefs.GetInt("ELog") != 1)//autoInit
			return;

		init(logURL);
	}

	public static void initAndSetAutoInit(string logURL, bool initNow, bool autoInit)
	{
		if(autoInit)
		{
			PlayerPrefs.SetInt("ELog", 1);
		}
		else
		{
			PlayerPrefs.SetInt("ELog", 0);
		}

		if(initNow)
		{
			init(logURL);
		}
	}

	public static void init(string logURL)
	{
		// logURL is stored only on the first call, even if enabled was already set.
		if (hasInit)
		{
			return;
		}
		hasInit = true;
		ELog.logURL = logURL;

		if(enabled)
			return;
		enabled = true;
		setDevice();

		// A new GUID per session tags every entry queued after it.
		guid = System.Guid.NewGuid().ToString();
		log2("initialized " + StartSceneManager.m_buildNum);
	}

	public static void setUserID(int userID)
	{
		ELog.userID = userID;
	}

	public static void setCommonData(string key, object data)
	{
		if (commonData == null)
		{
			commonData = new Dictionary<string, object>();
		}
		commonData[key] = data;
	}

	private static void setDevice()
	{
		device = SystemInfo.deviceModel + " " + SystemInfo.deviceName;
	}
}
