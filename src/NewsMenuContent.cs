/*
 * Base class for news panels. Initialize fills the title, body, background, optional foreground
 * and info button from a News item, marks the item read through NewsManager if it is unread, and
 * then passes the item to the subclass's OnInitialize for panel-specific fields. For bundled
 * items, image strings are sprite names given to SpriteSwapper; otherwise sprites come from
 * NewsManager.Instance.GetSprite. The info button listener is added once in Awake and reads the
 * item stored by the last Initialize.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
public abstract class NewsMenuContent : MonoBehaviour
{
    // Serialized variables
    [SerializeField] private SpriteSwapper m_Background = null;
    [SerializeField] private SpriteSwapper m_Foreground = null;
    [SerializeField] private Text m_TitleText = null;
    [SerializeField] private Text m_BodyText = null;
    [SerializeField] protected Button m_InfoButton = null;
    
    // Unserialized variables
    private News m_Content = null;

    private void Awake()
    {
        if (m_InfoButton != null)
        {
            // Registered once here rather than in Initialize, so initializing the panel again with
            // a new item does not stack listeners.
            m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
        }
    }

    public void Initialize(News content)
    {
        if (content == null)
        {
            // A null item leaves the panel untouched, including its active state, and OnInitialize
            // is not called.
            return;
        }
        
        m_Content = content;
        gameObject.SetActive(true);
        
        m_TitleText.text = m_Content.title;
        m_BodyText.text = m_Content.mainText;

        // bundled picks the image source: true passes mainImage to SpriteSwapper as a sprite name,
        // false fetches the sprite through NewsManager.
        if (m_Content.bundled == true)
        {
            m_Background.SetSizeRestrictedSprite(m_Content.mainImage, false);
        }
        else
        {
            LoadSprite(m_Background.myImg, m_Content.mainImage);
        }

        // The foreground is hidden when shopPackItemMain is empty, so a previous item's image does
        // not stay visible.
        if (!string.IsNullOrEmpty(m_Content.shopPackItemMain))
        {
            if (m_Content.bundled == true)
            {
                m_Foreground.SetSprite(m_Content.shopPackItemMain, false);
            }
            else
            {
                LoadSprite(m_Foreground.myImg, m_Content.shopPackItemMain);
            }

            m_Foreground.gameObject.SetActive(true);
        }
        else
        {
            m_Foreground.gameObject.SetActive(false);
        }

        //Show info button if there is tooltip text
        if (!string.IsNullOrEmpty(m_Content.moreInfoText))
        {
            m_InfoButton.gameObject.SetActive(true);
        }
        else
        {
            m_InfoButton.gameObject.SetActive(false);
        }

        if (m_Content.isRead == false)
        {
            // Only unread items are reported, so showing an already-read item makes no call.
            NewsManager.MarkNewsRead(m_Content.id);
        }
        
        // Runs last, after the shared fields are set and m_Content is stored.
        OnInitialize(m_Content);
    }

    protected void LoadSprite(Image image, string path)
    {
        // An empty path or a null sprite leaves the image's current sprite in place.
        if (!string.IsNullOrEmpty(path))
        {
            Sprite loadedSprite = NewsManager.Instance.GetSprite(path);
            if (loadedSprite != null)
            {
                image.sprite = loadedSprite;
            }
        }
    }

    protected virtual void OnInfoButtonClicked()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GSTooltip tooltip = new GSTooltip();
        // The tooltip uses the same moreInfoText that decided whether the button was shown.
        tooltip.localizedHeaderText = m_Content.title;
        tooltip.localizedInfoText = m_Content.moreInfoText;

        Tooltip.Get().OpenTooltip(tooltip);
    }
    
    protected abstract void OnInitialize(News content);
}
