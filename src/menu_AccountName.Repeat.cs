/*
 * Runs the account-name menu: it fills the name field, checks each edit, and sends the rename to
 * the server. Setup must run first, because it clears the saved flag and sets the field, the
 * colour and the Save button. InputChanged and InputDone both use GetNameErrors, which gives
 * either a localized error or null, to turn Save on or off. ButtonSave sends the name and, on
 * success, stores it locally, informs the village view, fires the optional callback and closes the
 * menu.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using I2.Loc;

public partial class menu_AccountName : GameMenu, IGameMenu
{
	public menu_AccountName() : base()
	{
	}
	/// <summary>
	/// Validates the name against the configured name validation regex
	/// </summary>
	/// <param name="name">Name to be validated</param>
	/// <returns><c>true</c>, if name is valid, <c>false</c> otherwise.</returns> 
	public static bool validate(String name)
	{
		// The pattern is read from configuration on each call, and the result is true if it
		// matches anywhere in the name; whether the whole name must match depends on anchors in
		// the configured pattern.
		Regex r = new Regex(GSProperties.ByIdAsString("name validation regex"));
		MatchCollection matches = r.Matches(name);
		return matches.Count > 0;
	}
	
	public void InputDone()
	{
		string error = GetNameErrors();
		if (error == null)
		{
			buttSave.interactable = true;
		}
		else
		{
			buttSave.interactable = false;
			PopupManager.Instance().NewOkayPopup( ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, error );
		}
	}
	
	public void InputChanged()
	{
		// The red or white colour reflects only the regex; the Save button state below also checks
		// length and profanity.
		txtInputName.textComponent.color = validate(txtInputName.text) ? Color.white : Color.red;
		
		string error = GetNameErrors();
		if (error == null)
		{
			buttSave.interactable = true;
		}
		else
		{
			buttSave.interactable = false;
		}
	}
	
	public void SetNameChangeCallback(System.Action<bool> nameChangeCallBack)
	{
		this.nameChangeCallBack = nameChangeCallBack;
	}
	
	public void Setup(bool isClosable = true)
	{
		nameSaved = false;
		
		if (!isClosable)
		{
			if (SocialManager.Instance.authenticationSuccessful && !System.String.IsNullOrEmpty(SocialManager.Instance.Alias()))
			{
				txtInputName.text = GameUtil.DecodeNonAsciiString(SocialManager.Instance.Alias());
			}
			else
			{
				txtInputName.text = ScriptLocalization.TXT_SCRIPTS_DefaultPlayerName;
			}
			txtInputName.text = GameUtil.GenerateName();
		}
		else
		{
			txtInputName.text = BlitzHelper.currentUser.GetUsername();
		}
		
		txtInputName.SelectAllText();
		keyboard = TouchScreenKeyboard.Open(txtInputName.text);
		Debug.Log("Name is now: " + txtInputName.text);
		// Runs the same checks as a user edit, so the field colour and the Save button match the
		// name just set.
		InputChanged();
		
		buttClose.interactable = isClosable;
		
		if (nameChangeCallBack != null)
			nameChangeCallBack(true);

		// Where the name is set at signup the AccountName menu doesn't have
		// the focus. So we set it manually here
		txtInputName.ActivateInputField ();
	}
	
	public void ButtonSave()
	{
		// The flag is set before the request, so repeated taps send only one rename; a server error
		// clears it so Save can be tried again.
		if (nameSaved)
			return;
				
		nameSaved = true;
		// Input stays blocked until the server replies; the callback clears the blocker on both
		// the error and the success path.
		LoadingManager.Instance.EnableInputBlocker();
		ServerManager.Instance.SendMSG_changeAccountName(txtInputName.text, delegate(ServerObjects.ServerObj_Response resp)
		{
			LoadingManager.Instance.DisableInputBlocker();
			
			if (resp.error != null)
			{
				nameSaved = false;
				PopupManager.Instance().NewOkayPopup( ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName );	
			}
			else
			{
				// The name is stored encoded, the reverse of the decoding applied to the social
				// alias in Setup.
				BlitzHelper.currentUser.SetUsername(GameUtil.EncodeNonAsciiString(txtInputName.text));
				VillageManager.Instance.m_villageMain.UsernameChanged();
				
				if (nameChangeCallBack != null)
					nameChangeCallBack(true);
				
				CloseMenu();
			}
		});
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure wins, so an accepted name is 4 to 12
	/// characters long. For example, "abc" gives the too-short message before the regex or
	/// profanity checks run, and a 13-character name gives too-long.
	/// </summary>
	private string GetNameErrors()
	{
		if (System.String.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length < 4)
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooShort;
		}
		if (System.String.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length > 12)
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooLong;
		}
		if (!validate(txtInputName.text))
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameHasInvalid;
		}
		if (BadwordsFilter.ContainsBadWords(txtInputName.text))
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity;
		}
		return null; // No errors.
	}
	
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			
		}
	}
}
