using UnityEngine;
using UnityEngine.UI;

// The stat tooltip's panel, image, header, info and the footers for the base, gear and talent parts.
public partial class StatTooltip
{
	public ZoopAnimation m_MainPanel;
	public SpriteSwapper m_Image;
	public Text m_HeaderText;
	public Text m_InfoText;
	public Text m_FooterText;
	public Text m_FooterTextGear;
	public Text m_FooterTextTalent;

	private RectTransform m_RectTransform;
	private GSTooltip m_TooltipToDisplay;
	private string m_LocalizedFooterText;
	private string m_LocalizedGearFooterText;
	private string m_LocalizedTalentFooterText;
}
