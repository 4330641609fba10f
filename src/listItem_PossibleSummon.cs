/*
 * Displays one summonable hero by class ID. Setup draws the portrait and rarity icons, and
 * SetOwningCondition greys out and locks heroes the user does not own. SetVip tints the row and
 * sets a VIP benefit tooltip. A click opens the hero info menu with a new Character built from the
 * class data.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_PossibleSummon : MonoBehaviour
{
    [SerializeField] private SimpleCharacterPortrait imgAvatar;
    public GameObject m_LockedLabel;
    [SerializeField] private Image m_VipIcon;
    [SerializeField] private Color m_VipLocked;
    private bool m_VipLockedState;
    private int m_ClassID;
    private Button m_Button;
    [SerializeField] private TooltipButton m_TT;

    private int m_vipUnlockTier;
    private bool m_Locked;

    public Image[] m_RankIconImages = new Image[0];
    private Color m_ActualRankColor = Color.yellow;
    private Color m_MaxRankColor = Color.grey;
    /// <summary>
    /// -1 means no owning condition has been applied; Setup resets it to this value.
    /// </summary>
    public int m_OwningCondition = -1;

    public bool Locked
    {
        get
        {
            return m_Locked;
        }
    }

    void Awake()
    {
        m_Button = GetComponent<Button>();
        // The Button is optional; without one the item does not respond to clicks.
        if(m_Button != null)
        {
            m_Button.onClick.AddListener(OnButtonClicked);
        }
    }

    public void Setup(int classID)
    {
        m_ClassID = classID;

        GSCharacter gs_char = GSCharacter.ByClassID(classID);
        imgAvatar.InitializeStaticCharacter(gs_char);

        // The rarity sets how many rank icons show; with rarity 3, icons 0 to 2 are
        // active and yellow, the rest hidden.
        int gsrankIdx = gs_char.rarity;
        for(int i = 0; i < m_RankIconImages.Length; i++)
        {
            m_RankIconImages[i].gameObject.SetActive(i < gsrankIdx);
            if(i < gsrankIdx)
            {
                m_RankIconImages[i].color = m_ActualRankColor;
            }
            else
            {
                m_RankIconImages[i].color = m_MaxRankColor;
            }
        }

        // Setup clears the stored condition but not m_Locked, so a reused item keeps its lock
        // until SetOwningCondition runs again.
        m_OwningCondition = -1;
    }

    public void SetVip(bool state, bool locked, int tier = 0)
    {
        // A locked item skips the VIP tint and tooltip, so the lock only wins if
        // SetOwningCondition runs before SetVip.
        if (m_Locked)
        {
            return;
        }

        // The tooltip argument is the unlock tier when locked, and the user's current VIP tier
        // otherwise.
        var titleText = LocUtil.Localize(locked ? "Data_GSTooltip_headerText_VipKeyLockedBenefit" : "Data_GSTooltip_headerText_VipKeyActiveBenefit");
        var infoText = LocUtil.Localize(locked ? "Data_GSTooltip_infoText_VipKeyLockedBenefit" : "Data_GSTooltip_infoText_VipKeyActiveBenefit",
            locked ? tier : Singleton<VipManager>.Instance.GetCurrentTierLevel());
        
        m_TT.SetCustomTooltip(titleText, infoText);

        m_VipIcon.gameObject.SetActive(state);
        m_VipIcon.color = locked ? m_VipLocked : Color.white;
        // A locked VIP state tints the icon, portrait and rarity frame with m_VipLocked; an
        // unlocked state resets them to white.
        imgAvatar.m_CharacterImage.myImg.color = locked ? m_VipLocked : Color.white;
        imgAvatar.m_RarityImage.myImg.color = locked ? m_VipLocked : Color.white;
        m_VipLockedState = locked;
        m_vipUnlockTier = tier;
    }

    void OnButtonClicked()
    {
        GSCharacter gs_char = GSCharacter.ByClassID(m_ClassID);
        Character actualChar = Character.FromCharacter(gs_char, 0, 0);
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
        {
            menu.Setup(actualChar, false);
        });
    }

    public void SetOwningCondition(int condition)
    {
        // Owned heroes are always unlocked, whatever the condition is.
        if (!BlitzHelper.currentUser.UserHasUnitWithClassID(m_ClassID))
        {
            // Condition 1 locks and desaturates, and 0 unlocks and restores the colors. Any other
            // value changes nothing on screen but is still stored.
            if (condition == 1)
            {
                if (m_LockedLabel != null)
                {
                    m_LockedLabel.SetActive(true);
                    // m_Locked is set only when a locked label exists, so without the label the
                    // hero is greyed out but SetVip still applies.
                    m_Locked = true;
                }
                UIDesaturater.SetDesaturated(imgAvatar.gameObject, true);
            }
            else if (condition == 0)
            {
                m_Locked = false;
                if (m_LockedLabel != null)
                {
                    m_LockedLabel.SetActive(false);
                }
                UIDesaturater.SetDesaturated(imgAvatar.gameObject, false);
            }

            m_OwningCondition = condition;
        }
        else
        {
            m_Locked = false;
            m_OwningCondition = condition;
        }

    }
}
