using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of InvasionActionButtonLink that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class InvasionActionButtonLink
{
	[SerializeField]
	private SpriteSwapper m_ActionButtonImage;

	[SerializeField]
	private Text m_ActionButtonText;

	private InvasionEvent m_Event;

	private float m_Timer;
}
