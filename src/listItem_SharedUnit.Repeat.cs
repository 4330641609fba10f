/*
 * Shows one slot for a shared unit: a portrait when Setup gets a unit, or an empty portrait with a
 * plus icon when it gets null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class listItem_SharedUnit : MonoBehaviour
{
	private SharedUnit m_SharedUnit;
	private Action<SharedUnit> m_OnButtonClickedCallback;
	private PlayerAvatar m_PlayerAvatar;


	void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}


	public void Setup(SharedUnit sharedUnit, Action<SharedUnit> onButtonClicked)
	{
		m_SharedUnit = sharedUnit;
		m_OnButtonClickedCallback = onButtonClicked;

		if (m_SharedUnit != null)
			SetupAsUnit();
		else
			SetupAsEmpty();
	}

	private void SetupAsUnit()
	{
		m_CharacterPortrait.InitializeCharacter(m_SharedUnit.ToCharacter());
		m_PlusIcon.SetActive(false);
	}

	private void SetupAsEmpty()
	{
		m_CharacterPortrait.InitializeEmpty();
		m_PlusIcon.SetActive(true);
	}


	/// <summary>
	/// The callback receives the unit before it is cleared, and the slot then returns to its empty
	/// state whatever the callback did.
	/// </summary>
	private void OnButtonClicked()
	{
		if (m_OnButtonClickedCallback != null)
			m_OnButtonClickedCallback(m_SharedUnit);

		m_SharedUnit = null;
		SetupAsEmpty();
	}
}
