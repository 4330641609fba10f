/*
 * A button row in the player profile that shows one hero's portrait and display power. Clicking it
 * opens Menu_HeroInfo set up with that hero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class listItem_PlayerProfileCharacter : MonoBehaviour
{
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField] private Text m_PowerText;

    private Button m_Button;

    private Character m_Character;

    /// <summary>
    /// The click listener is added once in Awake. Setup must run before a click, because the
    /// handler reads m_Character.
    /// </summary>
    private void Awake()
    {
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Character character)
    {
        m_Character = character;
        m_CharacterPortrait.InitializeStaticCharacter(m_Character);
        // Display power is rounded to the nearest integer before formatting, so 1234.6 is shown as
        // the formatted 1235.
        m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
    }

    private void OnButtonClicked()
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
        {
            menu.Setup(m_Character, false);
        });
    }
}
