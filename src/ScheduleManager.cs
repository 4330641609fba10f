/*
 * Tracks when scheduled items start and end, using a lazily created persistent component. It holds
 * two groups: the items that share the earliest upcoming start and the items that share the
 * earliest upcoming end. Once per second of unscaled time, it compares database time plus one
 * second against each group's time. When a group is due, it raises OnEventsStarted or
 * OnEventsEnded with the whole group and then searches for the next group. Searches happen only
 * once a current user exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ScheduleManager : MonoBehaviour {

	public static ScheduleManager Instance {

		get {

			if (s_Instance == null) {
				
				GameObject go = new GameObject("ScheduleManager");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<ScheduleManager>();
			}

			return s_Instance;
		}
	}

	public event Action<ISchedulable[]> OnEventsStarted;
	public event Action<ISchedulable[]> OnEventsEnded;

	private IEnumerator Start() {
		
		yield return new WaitUntil(() => {

			return BlitzHelper.currentUser != null;
		});

		// After a user appears, the first search waits until the end of that frame.
		yield return new WaitForEndOfFrame();

		FindNextStartingSchedulables();
		FindNextEndingSchedulables();
	}

	private void Update() {

		// Unscaled time keeps the check running when timeScale is zero.
		m_Timer += Time.unscaledDeltaTime;
		if (m_Timer < 1f)
			return;

		m_Timer = 0f;

		// The one-second lead lets a group due within the coming second fire on this tick instead
		// of up to a second late.
		DateTime currentDate = DBTimeHelper.GetCurrentDBDateTime().AddSeconds(1);

		// Empty groups are searched again every tick, which picks up schedules that appear later.
		if (BlitzHelper.currentUser != null && m_NextStartingSchedulables.Count == 0)
			FindNextStartingSchedulables();

		if (BlitzHelper.currentUser != null && m_NextEndingSchedulables.Count == 0)
			FindNextEndingSchedulables();

		if (m_NextStartingSchedulables.Count > 0 && currentDate >= m_NextStartingSchedulables[0].schedule.start) {

			if (OnEventsStarted != null) {
				// A throwing subscriber is swallowed so the next search still runs. Subscribers
				// after it in the invocation list are skipped for this group.
				try {
					OnEventsStarted(m_NextStartingSchedulables.ToArray());
				} catch { }
			}

			FindNextStartingSchedulables();
		}

		if (m_NextEndingSchedulables.Count > 0 && currentDate >= m_NextEndingSchedulables[0].schedule.end) {

			if (OnEventsEnded != null) {
				try {
					OnEventsEnded(m_NextEndingSchedulables.ToArray());
				} catch { }
			}

			FindNextEndingSchedulables();
		}
	}

	private void FindNextStartingSchedulables() {

		// lastStart remembers the group that just fired, so its items are not picked again.
		// Example: a group starting at T fires at T−1s because of the lead. Its items still pass
		// the start < now test, so only the start <= lastStart test excludes them.
		bool hadGroup = m_NextStartingSchedulables.Count > 0;
		var lastStart = hadGroup ? m_NextStartingSchedulables[0].schedule.start : DBTimeHelper.GetCurrentDBDateTime();

		m_NextStartingSchedulables.Clear();

		List<ISchedulable> events = GSSchedule.GetSchedulablesForCurrentDate();
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();

		for (int i = 0; i < events.Count; i++) {

			if (events[i].schedule.start < now || (hadGroup && events[i].schedule.start <= lastStart))
				continue;

			// Keeps only the earliest start. Equal starts join the group, and an earlier start
			// replaces it.
			if (m_NextStartingSchedulables.Count == 0 || events[i].schedule.start == m_NextStartingSchedulables[0].schedule.start)
				m_NextStartingSchedulables.Add(events[i]);

			else if (events[i].schedule.start < m_NextStartingSchedulables[0].schedule.start) {

				m_NextStartingSchedulables.Clear();
				m_NextStartingSchedulables.Add(events[i]);
			}
		}
	}

	private void FindNextEndingSchedulables() {

		m_NextEndingSchedulables.Clear();

		List<ISchedulable> events = GSSchedule.GetSchedulablesForCurrentDate();
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();

		for (int i = 0; i < events.Count; i++) {

			// Items that have already ended are skipped. Items with the same end time are grouped
			// and an earlier end replaces the group, as for starts.
			if (events[i].schedule.end < now)
				continue;

			if (m_NextEndingSchedulables.Count == 0 || events[i].schedule.end == m_NextEndingSchedulables[0].schedule.end)
				m_NextEndingSchedulables.Add(events[i]);

			else if (events[i].schedule.end < m_NextEndingSchedulables[0].schedule.end) {

				m_NextEndingSchedulables.Clear();
				m_NextEndingSchedulables.Add(events[i]);
			}
		}
	}

	/// <summary>
	/// Returns the linkingId of the last of today's items whose scheduleItemID matches, or an empty
	/// string if none match.
	/// </summary>
	public string GetMasterEventID(string eventID) {

		string masterID = string.Empty;

		List<ISchedulable> events = GSSchedule.GetSchedulablesForCurrentDate();
		for (int i = 0; i < events.Count; i++) {

			if (events[i].schedule.scheduleItemID == eventID)
				masterID = events[i].schedule.linkingId;
		}

		return masterID;
	}
}
