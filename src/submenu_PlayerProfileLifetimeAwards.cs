/*
 * Rebuilds the lifetime award list for a profile. It destroys the current entries, creates one
 * prefab item per award in the order GetSortedLifetimeAwards returns, and shows the award count.
 */
using Prime31.ZestKit;
using ServerObjects;
using System.Collections.Generic;
using UnityEngine;

public partial class submenu_PlayerProfileLifetimeAwards : GameMenu
{
    public void Setup(PlayerProfile profile)
    {
        while (m_LifetimeAwardsParent.childCount > 0)
        {
            Transform child = m_LifetimeAwardsParent.GetChild(0);
            // Destroy only takes effect at the end of the frame, so the child is detached first to
            // bring childCount down and let the loop finish.
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }

        m_Profile = profile;
        List<LifetimeAward> awards = m_Profile.GetSortedLifetimeAwards();

        for (int i = 0; i < awards.Count; ++i)
        {
            GameObject temp = GameObject.Instantiate(m_LifetimeAwardPrefab);
            temp.transform.SetParent(m_LifetimeAwardsParent, false);
            listItem_LifetimeAward listItemAward = temp.GetComponent<listItem_LifetimeAward>();
            listItemAward.Setup(awards[i]);
        }

        m_AwardCountText.text = awards.Count.ToString();
    }
}
