/*
 * Shows one shareable Character in a portrait and, on a button click, passes that Character to the
 * callback held by the data source given to Setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_ShareableUnit : MonoBehaviour, ScrollBox2ListItem<ShareableUnitDataSource>
{
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField] private Button m_Button;
    
    private ShareableUnitDataSource m_DataSource;
    private Character m_Unit;
    
    private void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(ShareableUnitDataSource data)
    {
        m_DataSource = data;
        m_Unit = m_DataSource.Unit;

        m_CharacterPortrait.InitializeCharacter(m_Unit);
    }

    /// <summary>
    /// Setup must run before any click, since m_DataSource is read here without a null check.
    /// </summary>
    private void OnButtonClicked()
    {
        if (m_DataSource.OnButtonClicked != null)
            m_DataSource.OnButtonClicked(m_Unit);
    }
}
