using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventInvasion that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventInvasion
{
	[SerializeField]
	private Text m_PhaseTimer;

	private bool m_ToMap;
}
