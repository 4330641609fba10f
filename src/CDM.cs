using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using CodeStage.AntiCheat.Detectors;
using Core;

/// <summary>
/// Sends tamper and non-store install reports to the server, each switched on by a server property
/// and capped per kind of report.
/// </summary>
public class CDM {
	private struct EncodedKey {
		public EncodedKey(string text, int offset) {
			Text = text;
			Offset = offset;
		}
		public string Text { get; private set; }
		public int Offset { get; private set; }
	}

	static readonly EncodedKey GEN = new EncodedKey("hirdljs", -5) ;
	static readonly EncodedKey INJ = new EncodedKey("mnwisxt", -10) ;
	static readonly EncodedKey OBS = new EncodedKey("lmvhxk|", -9) ;
	static readonly EncodedKey BAT = new EncodedKey("efoadcv", -2) ;
	static readonly EncodedKey MINW = new EncodedKey("fgpbplqbzdlw", -3) ;
	static readonly EncodedKey MAXW = new EncodedKey("`aj\\j^u\\t^fq", 3) ;
	static readonly EncodedKey MINV = new EncodedKey("jktftpuf}hy", -7) ;
	static readonly EncodedKey MAXV = new EncodedKey("ijsesg~e|gx", -6) ;
	static readonly EncodedKey MAXM = new EncodedKey("ghqcqe|cqwk", -4) ;
	static readonly EncodedKey MINW2 = new EncodedKey("den`njo`xbju`13", -1) ;
	static readonly EncodedKey MAXW2 = new EncodedKey("bcl^l`w^v`hs^/1", 1) ;

	static Queue<CdmMessage> m_Messages = new Queue<CdmMessage>();
	static Dictionary<string, Dictionary<string, int>> m_MessageCounts = new Dictionary<string, Dictionary<string, int>>();
	static Core.TaskManager.Task m_Task;

	public static void Start() {
		try {
			StartGen();
			StartInj();
			StartObs();
		}
		catch (Exception e) {
			Debug.LogErrorFormat("Caught exception while trying to start CDM:\n{0}", e);
		}
	}

	public static void Stop() {
		StopInj();
		StopObs();
	}

	/// <summary>
	/// Lowercases first, then moves each character by shift code points, e.g. Shift("ABC", 1) gives
	/// "bcd". Any uppercase in the input is lost before shifting.
	/// </summary>
	public static string Shift(string value, int shift) {
		value = value.ToLower();

		StringBuilder newStringBuilder = new StringBuilder();

		for (int i=0; i < value.Length; i++) {
			int k = (int)value[i];
			newStringBuilder.Append((char)(k + shift));
		}

		return newStringBuilder.ToString();
	}

	public static void CheckA(string check) {
		// The switch must read exactly 1; any other value, including a missing property read as 0,
		// sends nothing.
		bool shouldStart = GSProperties.ByIdAsInt(Shift(BAT.Text, BAT.Offset)) == 1;

		// If everything is off, just return
		if (shouldStart == false) {
			return;
		}

		Check(check, "a");
	}

	private static void Check(string check, string extra) {
		m_Messages.Enqueue(new CdmMessage(check, extra));

		// Only one send coroutine runs at a time. Reports queued while it runs are drained by the
		// same loop, because it checks the queue again after each send.
		if (m_Task == null) {
			m_Task = TaskManager.Instance.CreateTask("cdm", CheckCoroutine());
			m_Task.Start();
		}
	}

	private static IEnumerator CheckCoroutine() {
		// Wait a little before starting
		float minw = GSProperties.ByIdAsFloat(Shift(MINW.Text, MINW.Offset));
		float maxw = GSProperties.ByIdAsFloat(Shift(MAXW.Text, MAXW.Offset));
		// Both bounds are inclusive for float Random.Range, so the delay lies anywhere in [minw,
		// maxw].
		float random = UnityEngine.Random.Range(minw, maxw);

		yield return new WaitForSeconds(random);

		// Send any messages in the queue, but only if we haven't sent them too many times
		while (m_Messages.Count > 0) {
			CdmMessage message = m_Messages.Dequeue();

			if (CanSendMessage(message)) {
				// Note that we really don't care about whether the message was successfully sent
				yield return SendMessage(message);
			}
		}

		// Cleared only after the queue is empty, so the next Check starts a new coroutine.
		m_Task = null;
	}

	/// <summary>
	/// Counts are kept per Extra, then per Check. "b"/"x" and "a"/"x" are counted separately.
	/// </summary>
	private static IEnumerator SendMessage(CdmMessage message) {
		// Increment message count first, in case the message can't be sent (since otherwise we would loop forever)
		Dictionary<string, int> counts;
		if (m_MessageCounts.TryGetValue(message.Extra, out counts) == false) {
			counts = new Dictionary<string, int>();
			m_MessageCounts[message.Extra] = counts;
		}

		// Ensure the number is 0 if it hasn't been set yet
		int count;
		if (counts.TryGetValue(message.Check, out count) == false) {
			counts[message.Check] = 0;
		}

		counts[message.Check]++;

		float minw = GSProperties.ByIdAsFloat(Shift(MINW2.Text, MINW2.Offset));
		float maxw = GSProperties.ByIdAsFloat(Shift(MAXW2.Text, MAXW2.Offset));
		float random = UnityEngine.Random.Range(minw, maxw);

		yield return new WaitForSeconds(1);

		string minv = GSProperties.ByIdAsString(Shift(MINV.Text, MINV.Offset));
		string maxv = GSProperties.ByIdAsString(Shift(MAXV.Text, MAXV.Offset));

		// Ensure for valid parameters
		if (string.IsNullOrEmpty(minv) || minv.Length != 1 || string.IsNullOrEmpty(maxv) || maxv.Length != 1) {
			yield break;
		}

		int minc = minv[0];
		int maxc = maxv[0];

		// Int Random.Range excludes its upper bound, so the +1 lets maxc itself be chosen.
		string rand = Convert.ToString((char)UnityEngine.Random.Range(minc, maxc + 1));

		ServerManager.Instance.SendMSG_CDM(rand, message.Check, message.Extra);
	}

	/// <summary>
	/// A report never sent before is always allowed. Otherwise it is allowed only while its count
	/// stays below the property's cap, so a cap of 0 or less blocks repeats.
	/// </summary>
	private static bool CanSendMessage(CdmMessage message) {
		Dictionary<string, int> counts;
		if (m_MessageCounts.TryGetValue(message.Extra, out counts) == false) {
			return true;
		}

		int count;
		if (counts.TryGetValue(message.Check, out count) == false) {
			return true;
		}

		int d = GSProperties.ByIdAsInt(Shift(MAXM.Text, MAXM.Offset));

		return count < d;
	}

	private static void StartGen() {
		bool shouldStart = GSProperties.ByIdAsInt(Shift(GEN.Text, GEN.Offset)) == 1;

		// If everything is off, just return
		if (shouldStart == false) {
			return;
		}

		// Check only if the checks are available; ie. we are building for mobile
		if (Application.genuineCheckAvailable) {
			// The game didn't come from the store
			if (!Application.genuine) {
				Check("x", "b");
			}
		}
	}

	private static void StartInj() {
		bool shouldStart = GSProperties.ByIdAsInt(Shift(INJ.Text, INJ.Offset)) == 1;

		// If everything is off, just return
		if (shouldStart == false) {
			return;
		}

		// Listen for injection detection
		InjectionDetector.StartDetection(OnInjectionDetection);
	}

	private static void StartObs() {
		bool shouldStart = GSProperties.ByIdAsInt(Shift(OBS.Text, OBS.Offset)) == 1;

		// If everything is off, just return
		if (shouldStart == false) {
			return;
		}

		// Listen for obscured cheating detection
		ObscuredCheatingDetector.StartDetection(OnObscuredDetection);
	}

	private static void StopInj() {
		// Stop injection detection
		InjectionDetector.StopDetection();
	}

	private static void StopObs() {
		// Stop obscured cheating detection
		ObscuredCheatingDetector.StopDetection();
	}

	private static void OnInjectionDetection(string reason) {
		Check("y", "b");
	}

	private static void OnObscuredDetection() {
		Check("z", "b");
	}

	private class CdmMessage {
		public CdmMessage(string check, string extra) {
			Check = check;
			Extra = extra;
		}

		public string Check { get; private set; }
		public string Extra { get; private set; }
	}
}
