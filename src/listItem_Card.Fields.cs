using UnityEngine;
using UnityEngine.UI;

// A tiered gacha card: its box data and the menu it belongs to, the card and cost views, the buy
// button and the shortfall offered as a top-up.
public partial class listItem_Card
{
	public GameObject m_CardObject;
	public ZoopAnimation m_BuyZoop;
	public Text m_Cost;
	public Text m_CostOnButton;
	public Button m_BuyButton;
	public GameObject m_ActiveObject;
	public CanvasGroup m_Transparency;
	public UI.UISpineAnimationHandler m_Spine;
	public SpriteSwapper[] m_CardBack;
	public SpriteSwapper[] m_CostImage;
	public TooltipButton m_TT;

	private string m_EventID;
	private GSGachaBox m_Data;
	private Menu_TieredGacha m_Controller;
	private int m_Diff;
}
