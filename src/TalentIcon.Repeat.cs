/*
 * Sets up one talent icon in the talents submenu and passes its clicks to the parent menu.
 * Initialize stores the row, column, level and lock state. With no talent it hides every part;
 * otherwise it shows the sprite, the level text and a glow and border in the affinity colour. The
 * upgrade arrow appears only on unlocked icons that can still be raised, judged by the level cap,
 * the hero's talent points and the golden runes owned. OnClick sends the stored state back to the
 * parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/**
 * Filename: Talent Icon
 * Description: Specific interaction/priorities reference for icons located in subMenu - Talents.
 *				Priorities reference UI Map in the Talent Menu located in the Confluence Wiki
 */
public partial class TalentIcon : MonoBehaviour
{
	/// <summary>
	/// Caches the RectTransform on first access; TalentRow reads this size to work out the
	/// connector glow width.
	/// </summary>
	public Vector2 Size
	{
		get
		{
			if (m_RectTransform == null)
			{
				m_RectTransform = transform as RectTransform;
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

		// Row, index and levels are stored even for a null talent, but m_ParentMenu and m_Talent
		// keep their earlier values in that case.
		if (talent == null)
		{
			InitializeHidden();
			return;
		}

		m_ParentMenu = parent;
		m_Talent = talent;

		if (string.IsNullOrEmpty(m_Talent.m_DisplayIcon) == false)
		{
			m_Sprite.SetSprite(m_Talent.m_DisplayIcon);
		}

		m_Glow.gameObject.SetActive(level > 0);
		m_Glow.color = m_ParentMenu.GetColorForAffinity(m_Character.affinity);
		m_LockIcon.SetActive(!unlocked);
		m_Arrow.SetActive(false);
		m_GreyMask.gameObject.SetActive(level == 0);
		m_LevelContainer.SetActive(level > 0);
		m_LevelText.text = Core.Str.Build(level.ToString() + "/" + maxLevel.ToString());
		m_Border.gameObject.SetActive(true);
		m_Border.color = m_ParentMenu.GetColorForAffinity(m_Character.affinity);

		TalentTree talentTree = GSTalentPreset.GetTalentTree(m_Character.affinity);
		GSTalentPreset col = talentTree.GetTalentNode(row, index);

		// up turns false at the level cap, when talent points are below the node cost, or when
		// owned golden runes are below the rune cost; a rune cost of 2 with 1 rune owned blocks
		// the upgrade. If no rune items exist, the rune check passes.
		bool up = true;
		if (level == maxLevel)
		{
			up = false;
		}
		else if (m_Character.TalentPoints < col.m_Cost)
		{
			up = false;
		}
		else
		{
			if (col.m_GoldenRuneCost > 0)
			{
				var items = GSItem.ByCategoryId(35); // get all Golden Rune items
				if (items != null && items.Count > 0)
				{
					int v = 0;
					BlitzHelper.currentUser.items.TryGetValue(items[0].ID, out v); // get total all gold rune

					if (v < col.m_GoldenRuneCost)
					{
						up = false; // limit 
					}
				}
			}
		}

		m_Arrow.SetActive(unlocked && up);
		// The container shows on locked icons and on unlocked icons that can be upgraded, which
		// reduces to !unlocked || up.
		m_IconContainer.SetActive(!unlocked || unlocked && up);

		gameObject.SetActive(true);
		m_Sprite.gameObject.SetActive(true);
	}

	public void InitializeHidden()
	{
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
}
