/*
 * Runs a reusable popup with a title, a message and either one okay button or a yes/no pair. Every
 * Setup overload funnels into the eight-argument Setup, which first resets the popup through Close
 * and then fills texts and colors. Setup also adds a Close listener to each button, so an Open
 * call must follow a Setup call. Each Open overload reveals only the buttons it needs and adds
 * caller callbacks after the Close listener. While the object is active, OnEnable and OnDisable
 * keep the shared TimeScaleManager paused.
 */
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class GenericPopup : MonoBehaviour
{
	public void Setup(string title, string message)
	{
		// Assigns titles to all three buttons; the chosen Open overload decides which ones become
		// visible.
		this.Setup(title, message, ScriptLocalization.TXT_UI_Generic_Yes, ScriptLocalization.TXT_UI_Generic_No, ScriptLocalization.TXT_UI_Generic_OKAY, ColorConstants.buttonBlue, ColorConstants.buttonBlue, ColorConstants.buttonBlue);
	}

	public void Setup(string title, string message, string yesButtonTitle, string noButtonTitle, Color yesColor, Color noColor)
	{
		// The okay title is null here, for popups opened with one of the yes/no overloads.
		this.Setup(title, message, yesButtonTitle, noButtonTitle, null, yesColor, noColor, ColorConstants.buttonBlue);
	}

	public void Setup(string title, string message, string okayButtonTitle, Color okayColor)
	{
		// Yes and no titles are null here, for popups opened with one of the okay overloads.
		this.Setup(title, message, null, null, okayButtonTitle, ColorConstants.buttonBlue, ColorConstants.buttonBlue, okayColor);
	}

	public void Setup(string title, string message, string yesButtonTitle, string noButtonTitle, string okayButtonTitle, Color yesColor, Color noColor, Color okayColor)
	{
		// Close clears the listeners left by the previous Setup and Open, so callbacks never pile
		// up across uses.
		this.Close();
		Debug.LogWarning(string.Concat(new string[]
		{
			"Popup shown.  Title: \"",
			title,
			"\"  Message: \"",
			message,
			"\""
		}), null);
		this.m_TitleText.text = title;
		this.m_MessageText.text = message;
		LocUtil.AssignText(this.m_YesText, yesButtonTitle);
		LocUtil.AssignText(this.m_NoText, noButtonTitle);
		LocUtil.AssignText(this.m_OkayText, okayButtonTitle);
		// These Close listeners are added before any Open callbacks, so each click hides the popup
		// first and then runs the caller's callback.
		this.m_OkayButton.onClick.AddListener(delegate()
		{
			this.Close();
		});
		this.m_YesButton.onClick.AddListener(delegate()
		{
			this.Close();
		});
		this.m_NoButton.onClick.AddListener(delegate()
		{
			this.Close();
		});
		this.m_YesImage.color = yesColor;
		this.m_NoImage.color = noColor;
		this.m_OkayImage.color = okayColor;
	}

	public void Open()
	{
		// Only the okay button is shown here; yes and no stay hidden after Setup's Close.
		this.m_OkayButtonParent.SetActive(true);
		base.gameObject.SetActive(true);
		this.m_OkayButton.Select();
	}

	public void Open(UnityAction okayButtonCall)
	{
		this.m_OkayButtonParent.SetActive(true);
		if (okayButtonCall != null)
		{
			this.m_OkayButton.onClick.AddListener(okayButtonCall);
		}
		base.gameObject.SetActive(true);
		this.m_OkayButton.Select();
	}

	/// <summary>
	/// A single callback serves both buttons: yes passes true and no passes false.
	/// </summary>
	public void Open(UnityAction<bool> boolCall)
	{
		this.m_YesButtonParent.SetActive(true);
		this.m_NoButtonParent.SetActive(true);
		if (boolCall != null)
		{
			this.m_YesButton.onClick.AddListener(delegate()
			{
				boolCall(true);
			});
			this.m_NoButton.onClick.AddListener(delegate()
			{
				boolCall(false);
			});
		}
		base.gameObject.SetActive(true);
		// Selecting yes gives it initial keyboard or controller focus.
		this.m_YesButton.Select();
	}

	public void Open(UnityAction yesCall, UnityAction noCall)
	{
		this.m_YesButtonParent.SetActive(true);
		this.m_NoButtonParent.SetActive(true);
		if (yesCall != null)
		{
			this.m_YesButton.onClick.AddListener(yesCall);
		}
		if (noCall != null)
		{
			this.m_NoButton.onClick.AddListener(noCall);
		}
		base.gameObject.SetActive(true);
		this.m_YesButton.Select();
	}

	public void Close()
	{
		// Deactivating first triggers OnDisable and so unpauses, but only when the popup was
		// active.
		base.gameObject.SetActive(false);
		this.m_MessageText.text = string.Empty;
		this.m_TitleText.text = string.Empty;
		this.m_OkayButtonParent.SetActive(false);
		this.m_YesButtonParent.SetActive(false);
		this.m_NoButtonParent.SetActive(false);
		this.m_OkayButton.onClick.RemoveAllListeners();
		this.m_YesButton.onClick.RemoveAllListeners();
		this.m_NoButton.onClick.RemoveAllListeners();
	}

	private void OnEnable()
	{
		// The manager may be absent, for example in scenes without one, so it is checked before
		// use.
		if (TimeScaleManager.Get() != null)
		{
			TimeScaleManager.Get().Pause();
		}
	}

	private void OnDisable()
	{
		if (TimeScaleManager.Get() != null)
		{
			TimeScaleManager.Get().UnPause();
		}
	}
}
