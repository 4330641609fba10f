using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of subMenu_EventRewards that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class subMenu_EventRewards
{
	[SerializeField]
	private Button m_ButtonArrowDown;

	[SerializeField]
	private Button m_ButtonArrowUp;

	[SerializeField]
	private Text m_CharacterName;

	[SerializeField]
	private Text m_CharacterRarity;

	private int m_DisplayedClassID;

	private TournamentType m_DisplayedType;

	private ISchedulable m_EventData;

	private int m_GuildRank;

	[SerializeField]
	private ScrollBox m_ListRewards;

	private int m_PersonalRank;

	[SerializeField]
	private Transform m_PetAnimationParent;

	[SerializeField]
	private SpriteSwapper m_PetImage;

	[SerializeField]
	private GameObject m_PetInfoContainer;

	[SerializeField]
	private RarityBanner m_RarityBanner;

	[SerializeField]
	private SpriteSwapper m_RarityGem;

	[SerializeField]
	private Image m_RewardImage;

	[SerializeField]
	private GameObject m_RewardListItemPrefab;

	[SerializeField]
	private RectTransform m_RewardsBox;

	[SerializeField]
	private GameObject m_Star1;

	[SerializeField]
	private GameObject m_Star2;

	[SerializeField]
	private GameObject m_Star3;

	[SerializeField]
	private GameObject m_Star4;

	[SerializeField]
	private GameObject m_Star5;

	private List<GameObject> m_Stars;

	[SerializeField]
	private Text m_TextTourneyName;

	[SerializeField]
	private Text m_TextTrophyRange;
}
