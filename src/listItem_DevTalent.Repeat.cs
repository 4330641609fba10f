/*
 * Shows a character's name, talent level and talent points in a dev list and sends buy, upgrade
 * and refund talent requests for that character, redrawing level and points when each server reply
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class listItem_DevTalent : MonoBehaviour, ScrollBox2ListItem<DevTalentScrollBox2DataSource>
{
    
    public void Setup(DevTalentScrollBox2DataSource data) {
        m_Chara = data.Chara;
        
        // The display name and the name are joined with no space between them.
        m_UnitName.text = m_Chara.localizedDisplayName + m_Chara.localizedName;
        m_Level.text = m_Chara.TalentLevel.ToString();
        m_Points.text = m_Chara.TalentPoints.ToString();

        this.gameObject.SetActive(true);
    }

    public void ReInit()
    {
        m_Level.text = m_Chara.TalentLevel.ToString();
        m_Points.text = m_Chara.TalentPoints.ToString();
    }

    public void BuyTalentPoint()
    {
        ServerManager.Instance.SendMSG_BuyTalentPoint(m_Chara.unitID, (ServerObj_Response resp) => 
        {
            // ReInit rereads level and points from m_Chara; the response itself is not inspected.
            ReInit();
        });
    }

    public void BuyTalent()
    {
        ServerManager.Instance.SendMSG_UpgradeTalent(m_Chara.unitID, "test", (ServerObj_Response resp) =>
        {
            ReInit();
        });
    }

    public void RefundTalents()
    {
        ServerManager.Instance.SendMSG_RefundTalents(m_Chara.unitID, (ServerObj_Response resp) =>
        {
            ReInit();
        });
    }
}
