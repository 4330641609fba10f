using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of RaidEventManager that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class RaidEventManager
{
	private Dictionary<string, RaidEventData> m_EventData;

	private Dictionary<string, GSRaidEventPhase.TitanPhase> m_Phases;

	private float m_Timer;
}
