/*
 * Draws one node of a talent tree: its icon, the affinity-coloured border and glow, the level
 * text, a lock icon, and an arrow when the node is unlocked and can level up. Initialize caches
 * the node's row, index and levels, while a null talent shows an empty slot. OnClick hands those
 * cached values back to the parent menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//---
public class TalentIcon : MonoBehaviour
{
    #region Public Functions

    public Vector2 Size
    {
        get
        {
            if (m_RectTransform == null)
            {
                // The RectTransform is cached on the first read; Size returns the rect's width and
                // height in local units.
                m_RectTransform = this.transform as RectTransform;
            }
            return m_RectTransform.rect.size;
        }
    }

    public void Initialize(GSTalent talent, int row, int index, subMenu_Talents parent, int level, int maxLevel, Character character, bool unlocked)
    {
        m_Character = character;
        m_Level = level;
        m_MaxLevel = maxLevel;
        m_Unlocked = unlocked;
        m_Row = row;
        m_Index = index;

        if (talent == null)
        {
            // Returns before m_ParentMenu is assigned, so on a fresh icon OnClick does nothing.
            InitializeHidden();
            return;
        }

        m_ParentMenu = parent;

        m_Talent = talent;

        if (!string.IsNullOrEmpty(m_Talent.m_DisplayIcon))
        {
            m_Sprite.SetSprite(m_Talent.m_DisplayIcon);
        }
        // Level 0 shows the grey mask and hides the glow and level count; any level above 0 does
        // the reverse.
        m_Glow.gameObject.SetActive(level > 0);
        m_Glow.color = m_ParentMenu.GetColorForAffinity(m_Character.affinity);

        m_LockIcon.SetActive(!unlocked);

        m_Arrow.SetActive(false);
        m_GreyMask.gameObject.SetActive(level == 0);

        m_LevelContainer.SetActive(level > 0);
        m_LevelText.text = Core.Str.Build(level.ToString(), "/", maxLevel.ToString());

        m_Border.gameObject.SetActive(true);
        m_Border.color = m_ParentMenu.GetColorForAffinity(m_Character.affinity);

        TalentTree talentTree = GSTalentPreset.GetTalentTree(m_Character.affinity);
        // The tree is fetched again from the character's affinity to read this node's costs.
        GSTalentPreset talentPreset = talentTree.GetTalentNode(row, index);

        // The checks run in order: max level, then talent points against m_Cost, then golden
        // runes. For example, level 3 of 3 fails the first check, and 2 points against a cost of 3
        // fails the second.
        bool canLevelUp = true;
        if(level == maxLevel)
        {
            canLevelUp = false;
        }
        else if (m_Character.TalentPoints < talentPreset.m_Cost)
        {
            canLevelUp = false;
        }
        else if(talentPreset.m_GoldenRuneCost > 0)
        {
            // The rune is taken as the first item of category 35; if that list is null or empty,
            // the rune check passes.
            List<GSItem> runeItems = GSItem.ByCategoryId(35);
            if(runeItems != null && runeItems.Count > 0)
            {
                int amount = 0;

                // TryGetValue leaves amount at 0 when the user has no entry, so a user without
                // runes cannot level a node that costs runes.
                BlitzHelper.currentUser.items.TryGetValue(runeItems[0].ID, out amount);

                if(amount < talentPreset.m_GoldenRuneCost)
                {
                    canLevelUp = false;
                }
            }
        }

        m_Arrow.SetActive(unlocked && canLevelUp);
        // Equivalent to !unlocked || canLevelUp, so the container is hidden only for unlocked
        // nodes that cannot level up.
        m_IconContainer.SetActive(!unlocked || (unlocked && canLevelUp));
        gameObject.SetActive(true);
        m_Sprite.gameObject.SetActive(true);
    }

    public void InitializeHidden()
    {
        // Hides every visual part but leaves the icon's own GameObject active.
        m_Sprite.gameObject.SetActive(false);
        m_Border.gameObject.SetActive(false);
        m_Glow.gameObject.SetActive(false);
        m_GreyMask.gameObject.SetActive(false);
        m_LevelContainer.SetActive(false);
        m_IconContainer.SetActive(false);
        m_LockIcon.SetActive(false);
        m_Arrow.SetActive(false);
        gameObject.SetActive(true);
    }

    public void OnClick()
    {
        if(m_ParentMenu != null)
        {
            m_ParentMenu.OnTalentClicked(m_Talent, m_Row, m_Index, m_Level, m_MaxLevel, m_Unlocked);
        }
    }

    #endregion

    #region Inspector Data

    [SerializeField]
    public SpriteSwapper m_Sprite = null;
    [SerializeField]
    public Image m_Border = null;
    [SerializeField]
    public Image m_Glow = null;
    [SerializeField]
    public Image m_GreyMask = null;
    [SerializeField]
    public GameObject m_IconContainer = null;
    [SerializeField]
    public GameObject m_LockIcon = null;
    [SerializeField]
    public GameObject m_LevelContainer = null;
    [SerializeField]
    public Text m_LevelText = null;
    [SerializeField]
    public GameObject m_Arrow = null;

    #endregion

    #region Private Data

    GSTalent m_Talent;
    subMenu_Talents m_ParentMenu;
    RectTransform m_RectTransform;

    Character m_Character;
    int m_Level;
    int m_MaxLevel;
    bool m_Unlocked;
    int m_Row;
    int m_Index;

    #endregion
};
//---
