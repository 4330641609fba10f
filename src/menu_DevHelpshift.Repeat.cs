/*
 * Adds listeners at start so the two buttons open the Helpshift conversation view and the FAQ list
 * through HelpshiftManager.Instance.
 */
using UnityEngine.UI;

public partial class menu_DevHelpshift : GameMenu
{
    private void Start()
    {
        m_ConvoButton.onClick.AddListener(OnConvoButtonClicked);
        m_FaqButton.onClick.AddListener(OnFaqButtonClicked);
    }

    private void OnConvoButtonClicked()
    {
        HelpshiftManager.Instance.ShowConversation();
    }

    private void OnFaqButtonClicked()
    {
        HelpshiftManager.Instance.ShowFAQs();
    }
}
