/*
 * One row of the talent tree UI. Initialize resets the column counters and hides every icon;
 * InitializeIcon then fills single columns and widens the counters; SetConnectors sizes the row's
 * connector and glow bars from those counters. The plain connector reaches the last initialized
 * column. The glow covers the unlocked columns plus part of the next gap, scaled by level progress
 * read from the character's talent tree. SetConnectors must therefore run after the row's icons
 * are initialized.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class TalentRow : MonoBehaviour
{
    // Serialized variables
    [SerializeField] private Image m_Connector = null;
    [SerializeField] private Image m_ConnectorGlow = null;
    [SerializeField] private Text m_RowText = null;
    [SerializeField] private HorizontalLayoutGroup m_LayoutGroup = null;
    
    // Unserialized variables
    private subMenu_Talents m_Parent = null;
    private int m_MaxColumns = 0;
    private int m_UnlockedColumns = 0;
    
    [SerializeField] private System.Collections.Generic.List<TalentIcon> m_TalentIcons = new System.Collections.Generic.List<TalentIcon>();
    private int m_Row = -1;

    public void Initialize(subMenu_Talents parent)
    {
        m_Parent = parent;
        m_MaxColumns = 0;
        m_UnlockedColumns = 0;
    
        if (m_LayoutGroup == null)
        {
            // Falls back to the first HorizontalLayoutGroup on this object or its children when
            // none is assigned.
            m_LayoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
        }
    
        foreach (TalentIcon icon in m_TalentIcons)
        {
            icon.InitializeHidden();
        }
    }
    public void InitializeIcon(GSTalent talent, int row, int index, int level, int maxLevel, Character character, bool unlocked)
    {
        m_Row = row;
    
        if (talent == null)
        {
            m_TalentIcons[index].InitializeHidden();
        }
        else
        {
            m_TalentIcons[index].Initialize(talent, row, index, m_Parent, level, maxLevel, character, unlocked);
            if (unlocked)
            {
                // Tracks the highest unlocked column as index plus one, so unlocking column 2
                // counts 3.
                m_UnlockedColumns = Mathf.Max(m_UnlockedColumns, index + 1);
            }
        }
    
        // The glow colour follows the character's affinity and is set again on every call.
        m_ConnectorGlow.color = m_Parent.GetColorForAffinity(character.affinity);
        // Counts columns up to the highest index passed, whether filled or hidden. For example,
        // indexes 0 and 2 give 3.
        m_MaxColumns = Mathf.Max(m_MaxColumns, index + 1);
    }
    public void SetConnectors()
    {
        // The fill divides by the gaps between icons, so at least two icons are needed.
        if (m_TalentIcons.Count <= 1)
        {
            return;
        }

        if (m_Row < 0)
        {
            return;
        }

        if (m_MaxColumns < 2)
        {
            m_Connector.fillAmount = 0;
        }
        else
        {
            // Fraction of the bar across the filled gaps. For example, 4 icons and 3 columns give
            // 1/3 × 2 ≈ 0.67.
            m_Connector.fillAmount = (1.0f / (m_TalentIcons.Count - 1)) * (m_MaxColumns - 1);
        }

        if (m_Parent == null || m_Parent.Character == null || m_Parent.Character.Talents == null)
        {
            m_ConnectorGlow.fillAmount = 0;
            return;
        }
        
        TalentTree tree = GSTalentPreset.GetTalentTree(m_Parent.Character.affinity);
        int highestUnlockedColumn = tree.GetUnlockedColumnCount(m_Row, m_Parent.Character);
        // No unlocked column leaves the glow empty.
        if (highestUnlockedColumn == 0)
        {
            m_ConnectorGlow.fillAmount = 0;
            return;
        }

        Vector2 iconSize = m_TalentIcons[0].Size;
        float spacing = m_LayoutGroup.spacing;
        // For example, icon width 100, spacing 20 and two unlocked columns give 98 × 2 + 20 = 216
        // pixels.
        float pixelWidth = ((iconSize.x - 2) * highestUnlockedColumn) + (spacing * (highestUnlockedColumn - 1));

        int curLevel = tree.GetTalentLevel(m_Row, highestUnlockedColumn - 1, m_Parent.Character);
        int nextLevel = tree.GetRequiredUnlockLevel(m_Row, highestUnlockedColumn - 1);
        float levelFrac = ((float)curLevel / (float)nextLevel);
        // Progress toward the next unlock extends the glow into the following gap, mapped from
        // 0..1 to 0..spacing.
        float fracConversion = MathUtil.ConvertRange(levelFrac, 0, 1, 0, spacing);
        pixelWidth += fracConversion;
        float maxWidth = m_ConnectorGlow.GetComponent<RectTransform>().rect.size.x;
        // Converted to a fill fraction of the glow image's own width.
        float fillAmount = pixelWidth/maxWidth;
        m_ConnectorGlow.fillAmount = fillAmount;
    }

    public void SetRowHeader(int row, int points, int maxPoints)
    {
        // For example, row 2 with 5 of 10 points gives the tree label, then " 2 (5/10 ", then the
        // points label and ")".
        m_RowText.text = Core.Str.Build(LocUtil.Localize("TXT_UI_Talents_TalentTree") + " " + row + " (" + points + "/" + maxPoints + " " + LocUtil.Localize("TXT_UI_Talents_TalentPointsLowerCase") + ")");
    }
}
