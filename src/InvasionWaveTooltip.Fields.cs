using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of InvasionWaveTooltip that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class InvasionWaveTooltip
{
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortraitSource;

	[SerializeField]
	private Text m_Description;

	[SerializeField]
	private ZoopAnimation m_MainPanel;

	[SerializeField]
	private RectTransform m_RectTransform;

	[SerializeField]
	private Text m_TitleText;

	[SerializeField]
	private Text m_TotalPowerText;

	[SerializeField]
	private List<SimpleCharacterPortrait> portraitInstances = new List<SimpleCharacterPortrait>();
}
