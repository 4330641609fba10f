using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of InvasionEventLink that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class InvasionEventLink
{
	private InvasionEvent m_Event;

	[SerializeField]
	private Text m_PhaseTimer;

	private float m_UpdateTimer;
}
