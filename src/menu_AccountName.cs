/*
 * Lets the player choose and submit an account name. Setup fills the input field, opens the touch
 * keyboard and runs InputChanged. Each edit then re-runs GetNameErrors to enable or disable Save,
 * and InputDone also shows the error in a popup. ButtonSave sends the name to the server behind an
 * input blocker. On success it stores the name, updates the village view, fires the callback and
 * closes the menu. The nameSaved flag, reset by Setup, stops double submits.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Analytics;
using System.Security.Cryptography;

public class menu_AccountName : GameMenu, IGameMenu {
	public AccountNameCustomInputField txtInputName;
	public UnityEngine.UI.Button buttSave;
	public UnityEngine.UI.Button buttClose;
	System.Action<bool> nameChangeCallBack;

	private TouchScreenKeyboard keyboard;

	private bool nameSaved;

	/// <summary>
	/// The pattern comes from server properties. Any single match counts as valid, so unless the
	/// pattern is anchored, a name only needs a matching substring.
	/// </summary>
	public static bool validate(string name){
		Regex regex = new Regex(GSProperties.ByIdAsString("name validation regex"));
		MatchCollection matches = regex.Matches(name);
		return matches.Count > 0;
	}
	public void InputDone () {
		var error = GetNameErrors();
		if (error == null) {
			buttSave.interactable = true;
		} else {
			buttSave.interactable = false;
			PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, error);
		}
	}
	public void InputChanged () {
		// Red text flags only a regex failure, while Save also depends on the length and profanity
		// checks.
		txtInputName.textComponent.color = validate(txtInputName.text) ? Color.white : Color.red;
		var error = GetNameErrors();
		if (error == null) {
			buttSave.interactable = true;
		} else {
			buttSave.interactable = false;
		}
	}
	public void SetNameChangeCallback(Action<bool> nameChangeCallBack) {
		this.nameChangeCallBack = nameChangeCallBack;
	}

	/// <summary>
	/// Resetting nameSaved here lets a reopened menu save again after an earlier success left the
	/// flag set.
	/// </summary>
	public void Setup(bool isClosable = true) {
		nameSaved = false;
		if (!isClosable) {
			if (SocialManager.Instance.authenticationSuccessful && !string.IsNullOrEmpty(SocialManager.Instance.Alias())) {
				txtInputName.text = GameUtil.DecodeNonAsciiString(SocialManager.Instance.Alias());
			}
			else {
				txtInputName.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_DefaultPlayerName;
			}
			txtInputName.text = GameUtil.GenerateName();
		}
		else {
			txtInputName.text = BlitzHelper.currentUser.GetUsername();
		}
		txtInputName.SelectAllText();
		keyboard = TouchScreenKeyboard.Open(txtInputName.text);
		Debug.Log("Name is now: " + txtInputName.text);
		// Sets the Save button state for the prefilled name before the player types.
		InputChanged();
		buttClose.interactable = isClosable;
		if(this.nameChangeCallBack != null) {
			this.nameChangeCallBack(true);
		}
		txtInputName.ActivateInputField();
	}

	public void ButtonSave() {
		// Blocks a second request while one is pending; a server error clears this so Save can
		// be tried again.
		if (nameSaved) { return; }
		nameSaved = true;
		Singleton<LoadingManager>.Instance.EnableInputBlocker();
		ServerManager.Instance.SendMSG_changeAccountName(txtInputName.text, delegate (ServerObjects.ServerObj_Response resp) {
			Singleton<LoadingManager>.Instance.DisableInputBlocker();

			if (resp.error != null) {
				nameSaved = false;
				PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName);
			}
			else {
				// Stored in encoded form, matching the DecodeNonAsciiString used when an alias
				// prefills the field.
				BlitzHelper.currentUser.SetUsername(GameUtil.EncodeNonAsciiString(txtInputName.text));
				VillageManager.Instance.m_villageMain.UsernameChanged();
				if (this.nameChangeCallBack != null) {
					this.nameChangeCallBack(true);
				}
				CloseMenu();
			}
		});
	}

	/// <summary>
	/// Returns the first failing check's message in a fixed order, or null when the name passes all
	/// of them. For example, "abc" (3 chars) gives NameTooShort, and a 13-char name gives
	/// NameTooLong before the regex is tried.
	/// </summary>
	private string GetNameErrors() {
		if (string.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length < 4) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooShort;
		}
		if (string.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length > 12) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooLong;
		}
		if (!validate(txtInputName.text)) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameHasInvalid;
		}
		if (BadwordsFilter.ContainsBadWords(txtInputName.text)) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity;
		}
		return null;
	}
	public void ChangeTopConfig() {
	}
}
