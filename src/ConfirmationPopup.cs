/*
 * Shows a modal confirmation dialog built from a GSConfirmationPopupData record. Awake wires every
 * cancel button and the confirm button to handlers once. Setup must run before the popup is shown:
 * it stores the two callbacks, fills colors and texts, and then calls OpenMenu. Either click runs
 * its stored callback, if any, and then calls CloseMenu.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class ConfirmationPopup : GameMenu
{
	public ConfirmationPopup()
	{
		// This height is used as the layout's preferred height whenever the data does not request
		// resizing.
		this.m_StaticLayoutHeight = 252f;
	}

	private void Awake()
	{
		// All entries in m_CancelButtons share one handler, so any of them cancels the same way.
		for (int i = 0; i < this.m_CancelButtons.Length; i++)
		{
			this.m_CancelButtons[i].onClick.AddListener(new UnityAction(this.OnCancelButtonClicked));
		}
		this.m_ConfirmButton.onClick.AddListener(new UnityAction(this.OnConfirmButtonClicked));
	}

	public void Setup(GSConfirmationPopupData data, Action onConfirm, Action onCancel, params object[] descriptionArgs)
	{
		// On null data the popup is not opened and the previous callbacks stay in place.
		if (data == null)
		{
			Debug.LogError("Received null data while trying to open ConfirmationPopup", null);
			return;
		}
		// A null params array becomes an empty one, so Localize always receives an array.
		descriptionArgs = (descriptionArgs ?? new object[0]);
		this.m_OnConfirmCallback = onConfirm;
		this.m_OnCancelCallback = onCancel;
		this.m_DescriptionArgs = descriptionArgs;
		this.m_HeaderImage.color = data.HeaderColor;
		this.m_HeaderText.text = data.LocalizedHeaderText;
		this.m_DescriptionText.text = LocUtil.Localize(data.DescriptionLoc, descriptionArgs);
		this.m_CancelButtonImage.color = data.CancelButtonColor;
		this.m_CancelButtonText.text = data.LocalizedCancelButtonText;
		this.m_ConfirmButtonImage.color = data.ConfirmButtonColor;
		this.m_ConfirmButtonText.text = data.LocalizedConfirmButtonText;
		this.m_MainCancelButton.SetActive(!data.HideCancelButton);
		// In a Unity LayoutElement, -1 clears the preferred height, so a resizing popup takes its
		// height from its content instead of 252.
		this.m_DynamicLayoutElement.preferredHeight = ((!data.ResizePopup) ? this.m_StaticLayoutHeight : -1f);
		this.OpenMenu();
	}

	private void OnCancelButtonClicked()
	{
		// The callback runs before CloseMenu, so it sees the popup still open.
		if (this.m_OnCancelCallback != null)
		{
			this.m_OnCancelCallback();
		}
		this.CloseMenu();
	}

	private void OnConfirmButtonClicked()
	{
		if (this.m_OnConfirmCallback != null)
		{
			this.m_OnConfirmCallback();
		}
		this.CloseMenu();
	}
}
