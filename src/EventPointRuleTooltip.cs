/*
 * Shows one shared tooltip panel with a title, an item count, an optional bonus line, details and
 * an optional item icon, placed next to the mouse cursor. Callers reach the instance through Get
 * and pass texts to Open, which only stores them. The next Update applies the texts, measures the
 * laid-out panel, positions it and animates it in. It then discards the stored data, so each Open
 * shows the tooltip once. A left click or Escape animates the panel out.
 */
using UnityEngine;
using UnityEngine.UI;


public partial class EventPointRuleTooltip : MonoBehaviour
{
    /// <summary>
    /// Returns null until an instance has run Awake, and again after that instance is destroyed.
    /// </summary>
    public static EventPointRuleTooltip Get()
    {
        return s_Singleton;
    }

    public void Open(string localizedTitle, string localizedYourItems, string localizedCurrentBonus, string localizedDetails, string itemSprite)
    {
        m_TooltipData = new TooltipData(localizedTitle, localizedYourItems, localizedCurrentBonus, localizedDetails, itemSprite);
    }

    void Awake()
    {
        // The last instance to wake replaces any earlier one as the shared instance.
        s_Singleton = this;
        m_MainPanel.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        s_Singleton = null;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
        {
            m_MainPanel.ZoopEvent(false);
        }

        if (m_TooltipData != null)
        {
            DisplayTooltip();
        }
    }

    private void DisplayTooltip()
    {
        m_TitleText.text = m_TooltipData.Title;
        m_YourItemsText.text = m_TooltipData.YourItems;
        m_CurrentBonusContainer.SetActive(!string.IsNullOrEmpty(m_TooltipData.CurrentBonus));
        m_CurrentBonusText.text = m_TooltipData.CurrentBonus;
        m_DetailsText.text = m_TooltipData.Details;
        if (!string.IsNullOrEmpty(m_TooltipData.ItemSprite))
        {
            m_ItemIcon.gameObject.SetActive(true);
            m_ItemIcon.SetSprite(m_TooltipData.ItemSprite);
        }
        else
        {
            m_ItemIcon.gameObject.SetActive(false);
        }

        if (m_RectTransform == null)
        {
            m_RectTransform = GetComponent<RectTransform>();
        }
        // Calculating the tooltip size and position needs to happen after the tooltip objects active flag has been changed.
        float canvasScale = Core.Util.GetCanvasScale(m_RectTransform);

        // The panel is briefly activated so the layout rebuild and canvas update give it a real
        // size, then deactivated again so ZoopEvent(true) can show it with its animation.
        m_MainPanel.gameObject.SetActive(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);
        RectTransform tooltipRect = m_MainPanel.GetComponent<RectTransform>();
        // x is kept between the panel width plus 2 and the screen width minus 2, so the panel fits
        // when it extends left of this point. For example, scale 1, mouse x 100 and width 300 give
        // 95, which is clamped up to 302.
        float xPos = Mathf.Clamp(((Input.mousePosition.x / canvasScale) - 5f), tooltipRect.rect.width + 2f, (Screen.width / canvasScale) - 2f);
        float yPos = Mathf.Clamp(((Input.mousePosition.y / canvasScale) + 5), 2f, (Screen.height / canvasScale) - tooltipRect.rect.height - 2f);
        m_RectTransform.anchoredPosition = new Vector2(xPos, yPos);
        m_MainPanel.ZoopEvent(true);

        // Clearing the data stops Update from repositioning the panel every frame.
        m_TooltipData = null;
    }

    private class TooltipData
    {
        public TooltipData(string title, string yourItems, string currentBonus, string details, string itemSprite)
        {
            Title = title;
            YourItems = yourItems;
            CurrentBonus = currentBonus;
            Details = details;
            ItemSprite = itemSprite;
        }

        public string Title { get; private set; }
        public string YourItems { get; private set; }
        public string CurrentBonus { get; private set; }
        public string Details { get; private set; }
        public string ItemSprite { get; private set; }
    }
}
