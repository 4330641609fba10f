/*
 * Social news panel. From a News item it sets the background, then looks up social link data by
 * the item's id and, if found, fills the header and up to three link buttons. Button i pairs with
 * link i and with entry i of the image, header and description lists. A button whose link is empty
 * gets no click listener, and a button whose image is empty has its image hidden. If no link data
 * exists for the id, the texts and buttons keep what they showed before.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
public class NewsMenuSocial : MonoBehaviour
{
    // Serialized variables
    [SerializeField] private Text m_HeaderText = null;
    [SerializeField] private Text m_SubheaderText = null;
    [SerializeField] private SpriteSwapper m_BackgroundImage = null;
    
    /// <summary>
    /// These four lists are indexed in parallel. SetupButton reads index i of the image, header and
    /// description lists for each button index below 3, so those lists need an entry for each such
    /// button.
    /// </summary>
    [SerializeField] private List<Button> m_LinkedButtons = new List<Button>();
    [SerializeField] private List<Text> m_ButtonHeaders = new List<Text>();
    [SerializeField] private List<Text> m_ButtonDescriptions = new List<Text>();
    [SerializeField] private List<SpriteSwapper> m_ButtonImages = new List<SpriteSwapper>();

    
    // Unserialized variables
    private News m_Content = null;
    private GSSocialLinks m_SocialItem = null;
    /// <summary>
    /// GetLinks fills this with exactly three entries, using empty strings for missing links.
    /// </summary>
    private List<string> m_Buttonlinks = new List<string>();

    public void Initialize(News content)
    {
        m_Content = content;
        gameObject.SetActive(true);
        // mainImage is used directly as a sprite name here, with no bundled check.
        m_BackgroundImage.SetSprite(content.mainImage, false);
        
        // Looked up by the news id; a null result skips all header and button setup.
        m_SocialItem = GSSocialLinks.ByID(m_Content.id);
        
        if (m_SocialItem != null)
        {
            OnInitialize();
        }
    }

    private void OnInitialize()
    {
        m_HeaderText.text = LocUtil.Localize(m_SocialItem.title);
        m_SubheaderText.text = LocUtil.Localize(m_SocialItem.title);
        
        m_Buttonlinks = GetLinks();

        for (int i = 0; i < m_LinkedButtons.Count; i++)
        {
            // Listeners are cleared first so reinitializing does not add a second one, and a
            // button without a link is left with none.
            m_LinkedButtons[i].onClick.RemoveAllListeners();
            
            if (m_Buttonlinks.Count > i)
            {
                //Linked buttons have corresponding entries in m_Buttonlinks
                if (!string.IsNullOrEmpty(m_Buttonlinks[i]))
                {
                    // Copied to a local variable because the for-loop variable i is shared by
                    // every iteration's lambda. Capturing i directly would make each click read
                    // its value after the loop ended, which is one past the last button.
                    string link = m_Buttonlinks[i];
                    m_LinkedButtons[i].onClick.AddListener(() => OpenLink(link));
                }
            }
            // Runs for every button, whether or not it has a link.
            SetupButton(i);
        }
    }

    /// <summary>
    /// Empty links are kept as empty entries, so the list always has three. Entry i is always
    /// link i+1.
    /// </summary>
    private List<string> GetLinks()
    {
        List<string> links = new List<string>();
        
        if (!string.IsNullOrEmpty(m_SocialItem.buttonLink01))
        {
            links.Add(m_SocialItem.buttonLink01);
        }
        else
        {
            links.Add(string.Empty);
        }
        if (!string.IsNullOrEmpty(m_SocialItem.buttonLink02))
        {
            links.Add(m_SocialItem.buttonLink02);
        }
        else
        {
            links.Add(string.Empty);
        }
        if (!string.IsNullOrEmpty(m_SocialItem.buttonLink03))
        {
            links.Add(m_SocialItem.buttonLink03);
        }
        else
        {
            links.Add(string.Empty);
        }

        return links;
    }

    private void OpenLink(string link)
    {
        // Hands the URL to the platform to open, typically in the browser.
        Application.OpenURL(link);
    }

    private void SetupButton(int index)
    {
        // Indexes above 2 match no case, so any extra buttons keep their images and texts.
        switch (index)
        {
            case 0:
                if (string.IsNullOrEmpty(m_SocialItem.buttonImage01))
                {
                    // Only the image is hidden; the header and description keep their previous
                    // text.
                    m_ButtonImages[index].gameObject.SetActive(false);
                }
                else
                {
                    m_ButtonImages[index].gameObject.SetActive(true);
                    m_ButtonImages[index].SetSprite(m_SocialItem.buttonImage01, false);
                    m_ButtonHeaders[index].text = LocUtil.Localize(m_SocialItem.buttonHeader01);
                    m_ButtonDescriptions[index].text = LocUtil.Localize(m_SocialItem.buttonDescription01);
                }
                break;
            case 1:
                if (string.IsNullOrEmpty(m_SocialItem.buttonImage02))
                {
                    m_ButtonImages[index].gameObject.SetActive(false);
                }
                else
                {
                    m_ButtonImages[index].gameObject.SetActive(true);
                    m_ButtonImages[index].SetSprite(m_SocialItem.buttonImage02, false);
                    m_ButtonHeaders[index].text = LocUtil.Localize(m_SocialItem.buttonHeader02);
                    m_ButtonDescriptions[index].text = LocUtil.Localize(m_SocialItem.buttonDescription02);
                }
                break;
            case 2:
                if (string.IsNullOrEmpty(m_SocialItem.buttonImage03))
                {
                    m_ButtonImages[index].gameObject.SetActive(false);
                }
                else
                {
                    m_ButtonImages[index].gameObject.SetActive(true);
                    m_ButtonImages[index].SetSprite(m_SocialItem.buttonImage03, false);
                    m_ButtonHeaders[index].text = LocUtil.Localize(m_SocialItem.buttonHeader03);
                    m_ButtonDescriptions[index].text = LocUtil.Localize(m_SocialItem.buttonDescription03);
                }
                break;

        }
    }
}
