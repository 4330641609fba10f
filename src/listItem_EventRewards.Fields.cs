using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_EventRewards that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_EventRewards
{
	private string[] m_Banners;

	[SerializeField]
	private Transform m_HorizontalRewardsParent;

	[SerializeField]
	private SpriteSwapper m_ImgBG;

	[SerializeField]
	private GameObject m_PlayerBG;

	[SerializeField]
	private SpriteSwapper m_RankBG;

	[SerializeField]
	private Text m_TextRankRange;
}
