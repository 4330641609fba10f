/*
 * Fills a tooltip with an invasion event's title, description, enemy portraits and total enemy
 * power, then places it near the mouse cursor and animates it in. The zone-ID overload turns the
 * ID into an uppercased localized zone name, empty if the zone is unknown, and passes it to the
 * name overload. A left click or Escape animates the panel out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary> A tooltip displayed when clicking the move to zone button in the event map in <see cref="InvasionMapEventLink"/>. </summary>
public partial class InvasionWaveTooltip : MonoBehaviour
{
    public void SetUp(InvasionEvent invasion, int zoneID)
    {
        string zone = Core.Str.EMPTY;
        DB.BattleDB.BattleZone zoneData = null;
        if (DB.BattleDB.s_BattleZones.TryGetValue(zoneID, out zoneData))
        { zone = zoneData.localizedName.ToUpper(); }
        SetUp(invasion, zone);
    }

    public void SetUp(InvasionEvent invasion, string localizedZoneName)
    {
        // With no progress or no enemies, the method returns before touching the panel, so its
        // earlier contents and visibility stay as they were.
        if (invasion.progress == null) { return; }

        List<GSBattleEnemy> enemies = GSInvasionEventWave.GetEnemies(invasion.id, invasion.progress.difficulty);
        if (enemies.Count == 0) { return; }

        m_TitleText.text = LocUtil.Localize(invasion.invasionTargetLoc);
        m_Description.text = LocUtil.Localize("TXT_TT_InvasionWave_Desc", LocUtil.Localize(invasion.invasionTargetLoc), localizedZoneName);

        // Portraits from the previous call are destroyed so repeated calls do not stack them.
        foreach (SimpleCharacterPortrait portrait in portraitInstances)
        { Object.Destroy(portrait.gameObject); }
        portraitInstances.Clear();

        float totalPower = 0;
        foreach (GSBattleEnemy enemy in enemies)
        {
            // Every enemy counts toward the total power, even one with no character data and so no
            // portrait. For example, 1.5 × 100 plus 1 × 80 gives 230.
            totalPower += enemy.statMultiplier * enemy.power;
            GSCharacter data = GSStaticData<GSCharacter>.ByID(enemy.enemyID);
            if (data != null)
            {
                // Copies of the hidden source portrait are placed beside it under the same parent
                // and made visible.
                SimpleCharacterPortrait newPortrait = Object.Instantiate<SimpleCharacterPortrait>(m_CharacterPortraitSource);
                newPortrait.transform.SetParent(m_CharacterPortraitSource.transform.parent, false);
                newPortrait.InitializeStaticCharacter(data);
                newPortrait.gameObject.SetActive(true);
                portraitInstances.Add(newPortrait);
            }
        }
        m_TotalPowerText.text = Mathf.RoundToInt(totalPower).ToString();

        Display();
    }
    
    /// <summary> Position the tooltip. </summary>
    private void Display()
    {
        if (m_RectTransform == null)
        {
            // The rect that gets positioned is the first child, not this object's own transform.
            m_RectTransform = transform.GetChild(0) as RectTransform;
        }

        // Calculating the tooltip size and position needs to happen after the tooltip objects active flag has been changed.
        float canvasScale = Core.Util.GetCanvasScale(m_RectTransform);

        m_MainPanel.gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);
        RectTransform tooltipRect = m_MainPanel.GetComponent<RectTransform>();
        // x stays between the panel width plus 2 and the screen width minus 2, and y stays between
        // 2 and the screen height minus the panel height minus 2, all in canvas units.
        float xPos = Mathf.Clamp(((Input.mousePosition.x / canvasScale) - 5f), tooltipRect.rect.width + 2f, (Screen.width / canvasScale) - 2f);
        float yPos = Mathf.Clamp(((Input.mousePosition.y / canvasScale) + 5), 2f, (Screen.height / canvasScale) - tooltipRect.rect.height - 2f);
        m_RectTransform.anchoredPosition = new Vector2(xPos, yPos);
        m_MainPanel.ZoopEvent(true);
    }

    private void Awake()
    {
        m_MainPanel.gameObject.SetActive(false);
        m_CharacterPortraitSource.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
        {
            m_MainPanel.ZoopEvent(false);
        }
    }
}
