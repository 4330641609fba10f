using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of MapMissionPanel that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class MapMissionPanel
{
	[SerializeField]
	private GameObject NewBattleChest;

	private bool isNextLoot;

	public int m_BattleID;

	[SerializeField]
	private GameObject m_ChanceRewardsText;

	public int m_DailyPieceResetTime;

	[SerializeField]
	private Text m_DescriptionText;

	[SerializeField]
	private SpriteSwapper m_EventDecal;

	[SerializeField]
	private GameObject m_FoundRewardsImage;

	[SerializeField]
	private GameObject m_FoundRewardsText;

	[SerializeField]
	private SpriteSwapper m_HeroPieceImage;

	[SerializeField]
	private Image m_LockImage;

	private int m_MissionIndex;

	public Text m_MissionName;

	[SerializeField]
	private MapMissionPicker m_MissionPicker;

	private bool m_PlayingUnlockAnimation;

	public Button m_SelectButton;

	[SerializeField]
	private Image m_Selected;

	public ZoopAnimation m_SelectedImage;

	private float m_Timer;

	public Image m_UnSelectedImage;

	private float m_UnlockDuration;

	[SerializeField]
	private GameObject m_UnlockFX;

	[SerializeField]
	private Canvas m_UnlockFXCanvas;

	private bool m_Unlocked;
}
