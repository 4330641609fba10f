using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_DraftDungeonBattleSelect that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_DraftDungeonBattleSelect
{
	[SerializeField]
	private SimpleCharacterPortrait[] m_ActiveCharacterPortraits;

	private Character m_Char1;

	private Character m_Char2;

	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortraitOne;

	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortraitTwo;

	[SerializeField]
	private BattleCharacter m_DeadCharacter;

	[SerializeField]
	private Material m_DesaturateMaterial;

	[SerializeField]
	private SimpleCharacterPortrait m_DiscardedCharacterPortrait;

	[SerializeField]
	private Zinger m_DiscardedZinger;

	private List<Character> m_DraftedCharacters = new List<Character>();

	[SerializeField]
	private Transform m_FirstEmptySlot;

	[SerializeField]
	private Text m_FloorNameText;

	[SerializeField]
	private Text m_HeroesAvailableText;

	// True until a pick starts loading its hero (SelectCharacter), so Update drafts or spawns only a picked hero.
	private bool m_LoadFinished = true;

	[SerializeField]
	private SimpleCharacterPortrait m_NextUp1;

	[SerializeField]
	private SimpleCharacterPortrait m_NextUp2;

	[SerializeField]
	private Image[] m_OpponentProperties;

	private bool m_SelectAnimationFinished;

	[SerializeField]
	private Button m_SelectCharacterOneButton;

	[SerializeField]
	private Button m_SelectCharacterTwoButton;

	[SerializeField]
	private UIAnimationSequence m_SelectedAnimationSequence;

	private Character m_SelectedChar;

	[SerializeField]
	private SimpleCharacterPortrait m_SelectedCharacterPortrait1;

	[SerializeField]
	private SimpleCharacterPortrait m_SelectedCharacterPortrait2;

	[SerializeField]
	private Transform m_SelectedZingTarget;

	[SerializeField]
	private Zinger m_SelectedZinger;

	private float m_TimeLimit;

	[SerializeField]
	private Image m_TimeLimitBar;

	[SerializeField]
	private RectTransform m_TimeLimitPanel;

	[SerializeField]
	private Text m_TimeLimitText;

	private float m_Timer;

	private bool m_WaitingForSelection;
}
