using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_SelectedRaidEventHero that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_SelectedRaidEventHero
{
	[SerializeField]
	private Core.UI.ButtonBehaviour m_Button;

	private Character m_Character;

	[SerializeField]
	private GameObject m_EmptyContainer;

	private System.Action<Character> m_OnClickCallback;

	private System.Action<Character> m_OnHoldCallback;

	[SerializeField]
	private GameObject m_PetContainer;

	[SerializeField]
	private SpriteSwapper m_PetImage;

	public GSRaidEventPhase.TitanPhase m_Phase;

	[SerializeField]
	private SimpleCharacterPortrait m_Portrait;

	[SerializeField]
	private GameObject m_PortraitContainer;

	private RaidEventScrollBoxHeroData m_ScrollBoxData;

	private bool m_ShowPet;
}
