/*
 * Shows one character's portrait and rounded power, and reports clicks to the callback given to
 * Setup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Button))]
public partial class listItem_Avatar : MonoBehaviour
{
	void Awake()
	{
		m_Button = GetComponent<Button>();
		// The listener is added once in Awake, so calling Setup again only replaces the callback.
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character, Action<listItem_Avatar> onSelect)
	{
		m_Character = character;
		m_OnSelect = onSelect;

		m_CharacterPortrait.InitializeStaticCharacter(m_Character);

		m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
	}

	private void OnButtonClicked()
	{
		if(m_OnSelect != null)
		{
			m_OnSelect(this);
		}
	}
}
