/*
 * Shows a character's portrait and rounded power on a button, and reports taps through the
 * callback given to Setup, passing the item itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class listItem_Avatar : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait	m_CharacterPortrait;

	[SerializeField]
	private Text m_PowerText;

	private Button		m_Button;
	private Character	m_Character;
	private Action<listItem_Avatar> m_OnSelect;

	void Awake()
	{
		m_Button = GetComponent<Button>();

		// The listener is added once in Awake, so repeated Setup calls only swap the callback.
		m_Button.onClick.AddListener( OnButtonClicked );
	}

	public void Setup( Character character, Action<listItem_Avatar> onSelect )
	{
		m_Character = character;
		m_OnSelect = onSelect;

		m_CharacterPortrait.InitializeStaticCharacter( m_Character );
		m_PowerText.text = GameUtil.FormatNumber( Mathf.RoundToInt( m_Character.displayPower ) );
	}

	void OnButtonClicked()
	{
		if( m_OnSelect != null )
		{
			m_OnSelect( this );
		}
	}
}
