/*
 * Dev-only panel for reading and overwriting the saved intro tutorial progress. Start fills the
 * input field with the current progress and wires OnProgressChanged, which writes the typed value
 * back to PlayerPrefs as a non-negative number.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class DevTutorialProgress : MonoBehaviour 
{
	public void OpenDevPanel()
	{
		PopupManager.Instance().NewYesNoPopup("Are you dev?", "Don't lie to me! Do you work at TALDAVIO?", delegate (bool value) 
		{
			m_DevPanel.SetActive(value);
		});
	}

	private void Start()
	{
		int progress = PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0);
		m_DevProgressInputField.text = IntroTutorialManager.GetIntroTutorialProgress().ToString();
		
		m_DevProgressInputField.onEndEdit.AddListener(OnProgressChanged);
	}
	
	private void OnCheckDonePress(bool value)
	{
		m_DevPanel.SetActive(value);
	}
	
	private void OnProgressChanged(string value)
	{
		if(value == string.Empty) 
		{
			value = "0";
		}
		FindObjectOfType<DevStartManager>().newUserToggle.isOn = false;
		// An empty field has already become "0"; negative input clamps to 0, so "-3" saves 0 and
		// the field is rewritten to show "0".
		int progress = Mathf.Max(0, int.Parse(value));
		PlayerPrefs.SetInt("TUTORIAL_PROGRESS_KEY", progress);
		m_DevProgressInputField.text = progress.ToString();
		Debug.Log("Set Tutorial Progress");
	}
}
