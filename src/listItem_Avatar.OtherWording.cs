/*
 * Shows one character's portrait and rounded display power on a button, and hands the row itself
 * to the selection callback when clicked.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hooks up to button and character portrait.
/// </summary>
[RequireComponent(typeof(Button))]
public partial class listItem_Avatar: MonoBehaviour
{
    void Awake()
    {
        // RequireComponent guarantees the Button, and the listener is added once for the row's
        // lifetime.
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Character character, Action<listItem_Avatar> onSelect)
    {
        m_Character = character;
        m_OnSelect = onSelect;

        m_CharacterPortrait.InitializeStaticCharacter(m_Character);

        m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
    }

    void OnButtonClicked()
    {
        // Clicks before Setup is called do nothing.
        if (m_OnSelect != null)
        {
            m_OnSelect(this);
        }
    }
}
