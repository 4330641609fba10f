/*
 * Lays out one row of talent icons and the two connector bars behind them. Initialize hides every
 * icon and resets the column counts. InitializeIcon is then called for each column, recording the
 * row and the highest column reached. SetConnectors must run after that: the plain connector is
 * filled up to the highest column passed in, and the glow is filled up to the columns the talent
 * tree reports as unlocked, plus part of the next gap based on level progress.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

/**
 * Filename: Talent Row
 * Description: Specific interaction/priorities reference for rows located in subMenu - Talents.
 *				Priorities reference UI Map in the Talent Menu located in the Confluence Wiki
 */
public partial class TalentRow : MonoBehaviour
{
	/// <summary>
	/// Set to one past the highest index given to InitializeIcon, counting null talents too.
	/// </summary>
	private int m_MaxColumns = 0;
	private int m_UnlockedColumns = 0;

	public void Initialize(subMenu_Talents parent)
	{
		m_Parent = parent;
		m_MaxColumns = 0;
		m_UnlockedColumns = 0;

		if(m_LayoutGroup == null)
		{
			m_LayoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
		}

		foreach (var i in m_TalentIcons)
		{
			i.InitializeHidden();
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
			if (unlocked == true)
			{
				// An unlocked icon at index 2 raises the count to 3, even when lower indices are
				// locked.
				m_UnlockedColumns = Mathf.Max(m_UnlockedColumns, index + 1);
			}
		}

		m_ConnectorGlow.color = m_Parent.GetColorForAffinity(character.affinity);
		m_MaxColumns = Mathf.Max(m_MaxColumns, index + 1);
	}

	public void SetConnectors()
	{
		if (m_TalentIcons.Count <= 1)
		{
			return;
		}

		if (m_Row < 0)
		{
			return; // talent row is not initialized or row is not covered by current talent tree
		}

		if (m_MaxColumns < 2)
		{
			m_Connector.fillAmount = 0f;
		}
		else
		{
			// With 4 icons and m_MaxColumns 3, the fill is 1/3 × 2 ≈ 0.67, which reaches the third
			// icon.
			m_Connector.fillAmount = 1f / (m_TalentIcons.Count - 1) * (m_MaxColumns - 1);
		}

		if (m_Parent == null || m_Parent.Character == null || m_Parent.Character.Talents == null)
		{
			m_ConnectorGlow.fillAmount = 0f;
			return;
		}

		//We have to find the most-filled out unlocked row
		TalentTree talentTree = GSTalentPreset.GetTalentTree(m_Parent.Character.affinity);

		int unlockedColumns = talentTree.GetUnlockedColumnCount(m_Row, m_Parent.Character);
		if (unlockedColumns == 0)
		{
			m_ConnectorGlow.fillAmount = 0f;
		}
		else
		{
			Vector2 size = m_TalentIcons[0].Size;
			float spacing = m_LayoutGroup.spacing;
			// Each icon adds its width less 2 and each gap between icons adds the spacing; a width
			// of 100, spacing of 10 and 3 unlocked columns give 98×3 + 10×2 = 314.
			float width = (size.x - 2f) * unlockedColumns + spacing * (unlockedColumns - 1);

			int talentLevel = talentTree.GetTalentLevel(m_Row, unlockedColumns - 1, m_Parent.Character);
			int requiredLevel = talentTree.GetRequiredUnlockLevel(m_Row, unlockedColumns - 1);
			// The last unlocked talent's level over its required unlock level is converted from
			// the 0–1 range to 0–spacing, which extends the glow part of the way into the next
			// gap.
			float ratio = (float)talentLevel / (float)requiredLevel;
			float spacingAdjust = MathUtil.ConvertRange(ratio, 0, 1, 0, spacing);

			width += spacingAdjust;
			float maxWidth = m_ConnectorGlow.GetComponent<RectTransform>().rect.size.x;
			// The fill is the computed width as a fraction of the glow image's own width.
			m_ConnectorGlow.fillAmount = width / maxWidth;
		}
	}

	public void SetRowHeader(int row, int points, int maxPoints)
	{
		// Row 2 with 5 of 10 points reads as the localized tree label, then "2 (5/10", then the
		// localized points label and ")".
		m_RowText.text = Core.Str.Build(LocUtil.Localize("TXT_UI_Talents_TalentTree") + " " + row + " (" + points + "/" + maxPoints + " " + LocUtil.Localize("TXT_UI_Talents_TalentPointsLowerCase") + ")");
	}
}
