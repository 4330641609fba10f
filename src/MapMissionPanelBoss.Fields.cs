using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of MapMissionPanelBoss that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class MapMissionPanelBoss
{
	[SerializeField]
	private SpriteSwapper bossImage;

	[SerializeField]
	private Image bossUndiscovered;

	[SerializeField]
	private Text m_MissionName;
}
