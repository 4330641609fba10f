/*
 * Builds one listItem_DevAdUnit row per ad unit in the static data, the first time the menu is
 * enabled after AdUnitManager has initialized.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class menu_DevAdUnits : GameMenu {

    protected override void OnEnable() {
        base.OnEnable();
        
        if (!Singleton<AdUnitManager>.Instance.Initialized) return;
    
        Setup();
    }

    private void Setup() {
        if (m_SetupComplete) return;

        // The template is activated so its clones start active, then hidden again so it does not
        // show as a row.
        m_AdUnitListItemPrefab.SetActive(true);

        // Create list items
        foreach (KeyValuePair<string, GSAdUnit> p in GSStaticData<GSAdUnit>.data) {
            // Add to inventory scroll list
            GameObject listItemObj = Instantiate(m_AdUnitListItemPrefab, m_AdUnitParent, false) as GameObject;
            listItem_DevAdUnit listItem = listItemObj.GetComponent<listItem_DevAdUnit>();
            listItem.Setup(p.Key);
        }

        m_AdUnitListItemPrefab.SetActive(false);

        m_SetupComplete = true;
    }
}
