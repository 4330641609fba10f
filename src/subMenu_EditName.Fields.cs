using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The rename page's scene references and state: the name field, the price in crowns and the buy
// buttons, and the window that moves up out of the keyboard's way.
public partial class subMenu_EditName
{
	[SerializeField] private RectTransform m_WindowTransform;
	[SerializeField] private InputField m_InputField;
	[SerializeField] private Button m_BuyButton;
	[SerializeField] private Text m_BuyCostText;
	[SerializeField] private Button m_CrownsButton;
	[SerializeField] private Text m_CrownsText;
	[SerializeField] private Button m_BackgroundCloseButton;
	[SerializeField] private UIDesaturater[] m_DesaturateTargets;

	private PlayerProfile m_Profile;
	private int m_RenameCost;
	private bool m_RenameInProgress;
	private bool m_KeyboardClosing;
	private Canvas m_ParentCanvas;
	private RectTransform m_RectTransform;
	private Vector3 m_WindowStartPosition;
	private Vector3[] m_WindowWorldCorners;
	private Rect m_ZeroRect;
}
