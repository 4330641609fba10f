using System;
using UnityEngine;
using UnityEngine.UI;

// ConfirmationPopup's fields (the methods are in ConfirmationPopup.cs).
public partial class ConfirmationPopup
{
	[SerializeField]
	private Image m_HeaderImage;
	[SerializeField]
	private Text m_HeaderText;
	[SerializeField]
	private Text m_DescriptionText;
	// Sizes the popup: fixed at m_StaticLayoutHeight unless the data asks for a resize.
	[SerializeField]
	private LayoutElement m_DynamicLayoutElement;
	private float m_StaticLayoutHeight;

	[SerializeField]
	private Button m_ConfirmButton;
	[SerializeField]
	private Image m_ConfirmButtonImage;
	[SerializeField]
	private Text m_ConfirmButtonText;
	// Every button that cancels (the cancel button, the backdrop ...); m_MainCancelButton is the one shown.
	[SerializeField]
	private Button[] m_CancelButtons = new Button[0];
	[SerializeField]
	private GameObject m_MainCancelButton;
	[SerializeField]
	private Image m_CancelButtonImage;
	[SerializeField]
	private Text m_CancelButtonText;

	private Action m_OnConfirmCallback;
	private Action m_OnCancelCallback;
	private object[] m_DescriptionArgs;
}
