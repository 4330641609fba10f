/*
 * Builds a unit list item from a prefab in Resources. Instantiate always runs the GSCharacter
 * Setup, which sets the class icon and the first material. It then runs the Character Setup for an
 * owned unit, which sets the level text, rank pips and rank-up progress, or otherwise greys the
 * item out and disables its button. Callers toggle selection, the friend icon and the border
 * effect, and Equals treats two items as equal when they show the same unit ID.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public partial class listItem_Unit : MonoBehaviour {

    #region Public Methods

    public static listItem_Unit Instantiate(GSCharacter unitInfo, 
                                            bool vaultItem = false, 
                                            bool hideSubparts = false, 
                                            int index = 0)
    {
        listItem_Unit item = GameObject.Instantiate(
            Resources.Load<listItem_Unit>(ResourcePaths.LISTITEM_UNIT_RESOURCES_PATH));

        item.m_iconFriend.gameObject.SetActive(false);

        item.m_Index = index;

        item.ShowBorderFX(false);

        // Overloads are chosen by static type, so this always calls the GSCharacter version; the
        // cast below is needed to reach the Character overload.
        item.Setup(unitInfo, vaultItem);

        if (unitInfo is Character)
        {
            Character character_info = (Character)unitInfo;
            item.Setup(character_info, vaultItem);
        }
        else
        {
            item.SetUnowned();
        }

        if (hideSubparts)
        {
            item.m_RankProgressBar.gameObject.SetActive(false);
        }
        
        return item;
    }

    public void Setup(GSCharacter unitInfo, bool vaultUnit)
    {
        // SetUnowned later swaps this for material index 1.
        m_icon.GetComponent<Image>().material = m_GreyscaleMats[0];

        //Use Unowned Icon
        GSCharacter gsCharacter = GSCharacter.ByClassID(unitInfo.classID);
        // With no image set, the prefab's default icon stays.
        if (string.IsNullOrEmpty(gsCharacter.image))
            return;
        m_icon.SetSprite(gsCharacter.image);
    }


    public void Setup(Character unitInfo, bool vaultUnit)
    {
        NotificationHandler.SetAssociatedID(this.gameObject, unitInfo.unitID);

        m_UnitInfo = unitInfo;

        // For example, rank 6 with five pip images logs an error and returns before the text, pips
        // and bar are touched.
        if (unitInfo.rank > m_RankIconImages.Length)
        {
            Debug.LogError(GetType().Name + ".Setup: Rank " + unitInfo.rank + " is not supported, max rank is " + m_RankIconImages.Length + ".");
            return;
        }

        m_UnitInfoText.gameObject.SetActive(true); 

        if (vaultUnit == true)
        {
            // Random.Range with ints excludes the upper bound, so this shows 1 to 30 over either
            // 30 or 40.
            m_UnitInfoText.text = UnityEngine.Random.Range(1, 31) + " / " + UnityEngine.Random.Range(3, 5) * 10;
        }
        else
        {
            m_UnitInfoText.text = ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " " + unitInfo.level;
        }

        // Awakened levels other than 1 to 3 keep whatever rank color was set before.
        if (unitInfo.awakenedLevel == 1)
            m_ActualRankColor = DB.AwakenDB.s_AwakenColor1;
        if (unitInfo.awakenedLevel == 2)
            m_ActualRankColor = DB.AwakenDB.s_AwakenColor2;
        if (unitInfo.awakenedLevel == 3)
            m_ActualRankColor = DB.AwakenDB.s_AwakenColor3;

        // Pips below the rank get the rank color and the rest get m_MaxRankColor.
        for (int i = 0; i < m_RankIconImages.Length; ++i)
        {
            m_RankIconImages[i].gameObject.SetActive((i < unitInfo.rank));

            if (i < unitInfo.rank)
                m_RankIconImages[i].color = m_ActualRankColor;
            else
                m_RankIconImages[i].color = m_MaxRankColor;
        }

        // This overrides the activation set above, so every pip shows and only color marks the
        // rank.
        for (int i = 0; i < m_RankIconImages.Length; ++i)
        {
		    m_RankIconImages[i].gameObject.SetActive(true);
        }

        //setup progress bar
        GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(unitInfo);

        m_RankProgressBar.SetCurrentFill(0f);
        // Fill is owned tokens over required tokens, clamped to 0..1: 15 of 30 gives 0.5 and 45 of
        // 30 gives 1. With no token entry the fill stays 0.
        if (rankUpCosts != null && BlitzHelper.currentUser.items.ContainsKey(unitInfo.tokenItemID))
        {
            float amount = Mathf.Clamp((float)BlitzHelper.currentUser.items[unitInfo.tokenItemID] / rankUpCosts.tokenQuantity, 0, 1);
            m_RankProgressBar.SetCurrentFill(amount);
        }
        else if (rankUpCosts == null)
        {
            m_RankProgressBar.gameObject.SetActive(false);
        }

        // Runs after the branch above, so the bar ends up active only when a rank-up cost exists.
        if (rankUpCosts != null)
            m_RankProgressBar.gameObject.SetActive(true);

    }

    public void SetUnowned()
    {
        gameObject.GetComponent<Core.UI.ButtonBehaviour>().interactable = false;
        m_icon.GetComponent<Image>().material = m_GreyscaleMats[1];
    }

    public void ShowFriendIcon(bool b, int friendLvl)
    {
        m_iconFriend.gameObject.SetActive(b);

        // This overwrites the level text set by Setup with the friend's level.
        m_UnitInfoText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + friendLvl;
    }

    public Character GetUnitInfo()
    {
        return m_UnitInfo;
    }

    public void SetSelected(bool b)
    {
        m_SelectedImage.SetActive(b);
    }

    public bool IsSeleced()
    {
        // activeInHierarchy is false whenever any parent is inactive, even if the image itself is
        // active.
        return m_SelectedImage.activeInHierarchy;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public void ShowBorderFX(bool b)
    {
        m_FXborder.SetActive(b);
    }

    public override bool Equals(object o)
    {
        // Passing an object that is not a listItem_Unit throws on this cast; null or missing unit
        // info gives false.
        listItem_Unit other = (listItem_Unit)o;
        if (other == null || other.m_UnitInfo == null || this.m_UnitInfo == null)
            return false;

        // Two distinct items count as equal when they hold the same unitID.
        return this.m_UnitInfo.unitID == other.m_UnitInfo.unitID;
    }

    #endregion
}
