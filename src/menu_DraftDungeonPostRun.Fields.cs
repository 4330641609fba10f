using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_DraftDungeonPostRun that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_DraftDungeonPostRun
{
	[SerializeField]
	private Text m_HeroesAvailableText;

	private bool m_Initialized;

	[SerializeField]
	private Text m_RankText;

	[SerializeField]
	private Text m_RecordText;
}
