
/*
 * Binds a Pet to a tappable tile in the pet collection list. PetItemData carries the pet, its
 * parent menu, the tap callback and the glow and mass-sell flags. The tile writes those flags back
 * into the data whenever it changes them, so a later Setup with the same data restores them. Awake
 * hooks the button once; Setup copies the data in and calls UpdateDisplay. A click runs the
 * callback, lights the glow and clears new-item notifications.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;


#region Data
public class PetItemData : ScrollBox2DataSource
{
    public PetItemData(Pet pet, submenu_Pets parentMenu, System.Action<Pet> onTap)
    {
        Pet = pet;
        ParentMenu = parentMenu;
        OnTap = onTap;
    }

    public System.Type ListItemType()
    {
        return typeof(listItem_CollectionPet);
    }

    public Pet Pet { get; private set; }
    public submenu_Pets ParentMenu { get; private set; }
    public System.Action< Pet > OnTap { get; private set; }
    /// <summary>
    /// The list item writes these flags as well as reading them, so the data holds the current
    /// highlight and mass-sell selection.
    /// </summary>
    public bool GlowState { get; set; }
    public bool MassSellState { get; set; }
}
#endregion

#region ListItem
public partial class listItem_CollectionPet : MonoBehaviour, ScrollBox2ListItem<PetItemData>
{
    [SerializeField] private Button m_Button;
    [SerializeField] private SpriteSwapper m_PetImage;
    [SerializeField] private SpriteSwapper m_RarityIcon;
    [SerializeField] private GameObject m_SelectGlow;
    [SerializeField] private Text m_LevelText;
    [SerializeField] private GameObject m_EquippedIcon;
    [SerializeField] private GameObject m_EquippedGradient;
    [SerializeField] private UIDesaturater m_Desaturator;
    [SerializeField] private Image[] m_MassSellDarkenImages;
    [SerializeField] private Color m_MassSellColor = Color.grey;
    [SerializeField] private float m_MassSellAlpha = 0.5f;
    [SerializeField] private CanvasGroup m_MassSellCanvasGroup;
    [SerializeField] private GameObject m_MassSellCheckmark;

    private RectTransform m_RectTransform;
    private NotificationHandler m_NotificationHandler;

    private PetItemData m_PetItemData;

    private submenu_Pets m_ParentMenu;
    private System.Action<Pet> m_OnTap;

    public Pet pet
    {
        get
        {
            return m_PetItemData.Pet;
        }
    }
        
    
    /// <summary>
    /// The listener is added once per component lifetime, and Setup never touches the button, so
    /// rebinding does not stack listeners.
    /// </summary>
    void Awake()
    {
        m_RectTransform = transform as RectTransform;
        m_NotificationHandler = GetComponentInChildren<NotificationHandler>();
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(PetItemData petItemData)
    {
        // Renames the GameObject with the pet id so tiles can be told apart in the hierarchy.
        name = Core.Str.Build("listItem_CollectionPet ", petItemData.Pet.id);

        m_PetItemData = petItemData;

        m_ParentMenu = m_PetItemData.ParentMenu;
        m_OnTap = m_PetItemData.OnTap;
        m_PetImage.SetSprite(m_PetItemData.Pet.image);
        m_RarityIcon.SetSprite(m_PetItemData.Pet.rarityIcon);
        SetGlowActive(m_PetItemData.GlowState);

        SetMassSellState(m_PetItemData.MassSellState);
        UpdateDisplay();

        NotificationHandler.SetAssociatedID( gameObject, AlertManager.AlertCategory.Pet, m_PetItemData.Pet.petID);
    }

    /// <summary>
    /// Branch order decides the look. A pet above the parent menu's character level is greyed with
    /// a red level even if equipped. An equipped pet is greyed with the gradient, and any other pet
    /// is shown in full colour. For example, a level 12 pet on a level 10 character takes the first
    /// branch. The level checks are skipped when the menu has no character.
    /// </summary>
    public void UpdateDisplay()
    {
        m_LevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_PetItemData.Pet.level;
        m_EquippedIcon.SetActive(m_PetItemData.Pet.equippedTo != null);
        m_MassSellCheckmark.SetActive(m_PetItemData.MassSellState);

        if (m_ParentMenu.character != null && m_PetItemData.Pet.level > m_ParentMenu.character.level)
        {
            m_Desaturator.SetGreyscaled(true);
            m_EquippedGradient.SetActive(false);
            m_LevelText.color = ColorConstants.invalidRed;
        }
        else if (m_PetItemData.Pet.equippedTo != null)
        {
            m_Desaturator.SetGreyscaled(true);
            m_EquippedGradient.SetActive(true);
            m_LevelText.color = ColorConstants.textGrey;
        }
        else if (m_ParentMenu.character != null && m_PetItemData.Pet.level > m_ParentMenu.character.level)
        {
            m_Desaturator.SetGreyscaled(true);
            m_EquippedGradient.SetActive(false);
            m_LevelText.color = ColorConstants.invalidRed;
        }
        else if (m_PetItemData.Pet.equippedTo == null)
        {
            m_Desaturator.SetGreyscaled(false);
            m_EquippedGradient.SetActive(false);
            m_LevelText.color = Color.white;
        }
    }

    /// <summary>
    /// When active, tints the listed images with m_MassSellColor and fades the whole group to
    /// m_MassSellAlpha, which is 0.5 by default. When inactive, resets them to white and full
    /// opacity.
    /// </summary>
    public void SetMassSellState(bool active)
    {
        m_PetItemData.MassSellState = active;
        foreach (Image i in m_MassSellDarkenImages)
        {
            i.color = active ? m_MassSellColor : Color.white;
        }
        m_MassSellCanvasGroup.alpha = active ? m_MassSellAlpha : 1f;
        m_MassSellCheckmark.SetActive(active);
    }

    public void SetGlowActive(bool active)
    {
        m_PetItemData.GlowState = active;
        m_SelectGlow.SetActive(active);
    }

    /// <summary>
    /// The callback runs before the glow is set, and this method only ever turns the glow on.
    /// </summary>
    void OnButtonClicked()
    {
        if (m_OnTap != null)
            m_OnTap(m_PetItemData.Pet);

        SetGlowActive(true);

        m_NotificationHandler.ButtonClearNewNotifications();
    }
}
#endregion
