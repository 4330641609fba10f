using UnityEngine;
using UnityEngine.UI;

// One of the stacked contextual tooltips: its panel, layout, header, info and image (in a sectional
// and a full form), the tooltip shown, and where it sits in the stack.
public partial class MultiTip
{
	public ZoopAnimation m_MainPanel;
	public VerticalLayoutGroup m_VerticalLayoutGroup;
	public Text m_SectionalHeaderText;
	public Text m_SectionalInfoText;
	public Text m_FullHeaderText;
	public Text m_FullInfoText;
	public SpriteSwapper m_Image;

	public RectTransform m_RectTransform;

	private GSTooltip m_TooltipToDisplay;
	private int m_NumberOfTooltips;
	private float f_XOffset;
	private float f_YOffset;
	private float f_Spacing;
}
