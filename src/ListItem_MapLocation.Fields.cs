using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of ListItem_MapLocation that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class ListItem_MapLocation
{
	[SerializeField]
	private Spine.Unity.SkeletonGraphic islandSkeletonGraphic;

	private bool m_Darkened;

	[SerializeField]
	private Transform m_IslandParent;

	[SerializeField]
	private Text m_LevelText;

	[SerializeField]
	private Image m_LockedImage;

	[SerializeField]
	private Text m_NameText;

	[SerializeField]
	private Image[] m_StarImages;

	[SerializeField]
	private Transform unlockFX;
}
