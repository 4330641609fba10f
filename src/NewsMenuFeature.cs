/*
 * Feature news panel that adds the item's enable date and a more-info button to the base panel's
 * fields; the button appears only when the item has moreInfoText.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class NewsMenuFeature : NewsMenuContent
{
    // Serialized variables
    [SerializeField] private GameObject m_ButtonObject = null;
    [SerializeField] private Text m_Date = null;
    [SerializeField] private Text m_ButtonText = null;

    protected override void OnInitialize(News content)
    {
        if (content == null)
        {
            return;
        }
        
        System.DateTime date = DBTimeHelper.ConvertToDateTime(content.newsEnableTime);
        // Shows a two-digit month, a slash and a two-digit day, with no year.
        m_Date.text = date.ToString("MM/dd");
        
        if (string.IsNullOrEmpty(content.moreInfoText))
        {
            m_ButtonObject.SetActive(false);
        }
        else
        {
            m_ButtonObject.SetActive(true);
            m_ButtonText.text = LocUtil.Localize("TXT_UI_Generic_More_Info_Caps");
        }
        
        gameObject.SetActive(true);
    }
}
