/*
 * Shows a debug scroll row for one character's talents: name, talent level and points. Its actions
 * send buy-point, upgrade and refund requests to the server. Each completion callback re-reads the
 * level and points from the stored character.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_DevTalent : MonoBehaviour, ScrollBox2ListItem<DevTalentScrollBox2DataSource>, ScrollBox2ListItem
{
	[SerializeField]
	private Text m_UnitName;

	[SerializeField]
	private Text m_Level;

	[SerializeField]
	private Text m_Points;

	private Character m_Chara;

	public void Setup(DevTalentScrollBox2DataSource data)
	{
		m_Chara = data.Chara;
		m_UnitName.text = m_Chara.localizedDisplayName + m_Chara.localizedName;
		m_Level.text = m_Chara.TalentLevel.ToString();
		m_Points.text = m_Chara.TalentPoints.ToString();
		// The row is activated here, so a row created inactive becomes visible once it is set up.
		base.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Reads the character stored by Setup, so it is only meaningful after Setup has run.
	/// </summary>
	public void ReInit()
	{
		m_Level.text = m_Chara.TalentLevel.ToString();
		m_Points.text = m_Chara.TalentPoints.ToString();
	}

	public void BuyTalentPoint()
	{
		ServerManager.Instance.SendMSG_BuyTalentPoint(m_Chara.unitID, delegate
		{
			ReInit();
		});
	}

	public void BuyTalent()
	{
		ServerManager.Instance.SendMSG_UpgradeTalent(m_Chara.unitID, "test", delegate
		{
			ReInit();
		});
	}

	public void RefundTalents()
	{
		ServerManager.Instance.SendMSG_RefundTalents(m_Chara.unitID, delegate
		{
			ReInit();
		});
	}
}
