/*
 * Displays a slot holding either a shared unit's portrait or an empty portrait with a plus icon,
 * chosen by whether Setup gets a null unit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class listItem_SharedUnit : MonoBehaviour
{
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField] private GameObject m_PlusIcon;
    [SerializeField] private Button m_Button;

    private SharedUnit m_SharedUnit;
    private Action<SharedUnit> m_OnButtonClickedCallback;
    private int m_Slot;

    private void Awake()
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
    /// The callback receives the unit that was shown, or null for an empty slot; afterwards the
    /// slot is reset to empty whatever the callback did.
    /// </summary>
    private void OnButtonClicked()
    {
        if (m_OnButtonClickedCallback != null)
            m_OnButtonClickedCallback(m_SharedUnit);
        
        m_SharedUnit = null;
        SetupAsEmpty();
    }
}
