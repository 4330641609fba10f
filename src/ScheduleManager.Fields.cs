using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of ScheduleManager that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class ScheduleManager
{
	private static ScheduleManager s_Instance;

	private List<ISchedulable> m_NextEndingSchedulables = new List<ISchedulable>();

	private List<ISchedulable> m_NextStartingSchedulables = new List<ISchedulable>();

	private float m_Timer;
}
