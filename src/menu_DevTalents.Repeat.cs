/*
 * Each time the menu is enabled, it lists every current-user unit whose rarity gives
 * GSTalentUnlock.GetUnlockedColumnCount(rarity, 50) a positive count. Each listed unit gets one
 * DevTalentScrollBox2DataSource, built into the scroll box from a template that is kept hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DevTalents : GameMenu
{
    protected override void OnEnable()
    {
        base.OnEnable();
        Init();
    }

    private void Init()
    {
        // The template is hidden before the rows are built from it.
        m_Prefab.SetActive(false);
        var dataSources = new List<DevTalentScrollBox2DataSource>();
        foreach (var unit in BlitzHelper.currentUser.units.Values)
        {
            int rarity = (int)unit.rarity;
            if (GSTalentUnlock.GetUnlockedColumnCount(rarity, 50) <= 0)
            {
                continue;
            }

            dataSources.Add(new DevTalentScrollBox2DataSource(unit));
        }

        m_Scroll.AddItems(dataSources, m_Prefab);
    }
}
