/*
 * Dev menu with two buttons that, once Start has wired their listeners, open either a support
 * conversation or the FAQ screen through the shared manager singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DevHelpshift : GameMenu
{
	[SerializeField] private Button m_ConvoButton;
	[SerializeField] private Button m_FaqButton;


	/// <summary>
	/// Start runs once per component, so the listeners are added a single time even if the menu is
	/// enabled again.
	/// </summary>
	void Start()
	{
		m_ConvoButton.onClick.AddListener(() =>
		{
			OnConvoButtonClicked();
		});

		m_FaqButton.onClick.AddListener(() =>
		{
			OnFaqButtonClicked();
		});
	}

	//-----------------------------------------------------------------------

	private void OnConvoButtonClicked()
	{
		Singleton<HelpshiftManager>.Instance.ShowConversation();
	}

	//-----------------------------------------------------------------------

	private void OnFaqButtonClicked()
	{
		Singleton<HelpshiftManager>.Instance.ShowFAQs();
	}
}
