using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of Menu_EventXP that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class Menu_EventXP
{
	[SerializeField]
	private GameObject m_FightButton;

	[SerializeField]
	private Text m_PhaseTimer;

	private bool m_ToMap;

	private long m_timeSeconds;
}
