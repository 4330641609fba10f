/*
 * Builds a scrollable list or grid on a UI object. On first use it creates a child "contentBox"
 * anchored at the top-left and adds an Image, an optional Mask and a ScrollRect that scrolls that
 * box. Items are parented into the box and kept in contentList, whose order is the layout order.
 * After each add or remove, Sort places every item in rows or columns and resizes the box so the
 * ScrollRect knows its scroll range. Initialize is guarded by a flag and runs from Awake and from
 * each mutator, so items can be added before Awake. ListItemInternal is a small holder for a list
 * entry's object, transform and data source.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class ScrollBox : MonoBehaviour
{
    /// <summary>
    /// The left and top insets set where the first item starts, and the right and bottom insets are
    /// added to the final content size. Initialize sets them to zero if they are null.
    /// </summary>
    [SerializeField]
    private RectOffset contentInsets;

    public enum FillType
    {
        LtoR_TtoB,  // left to right, then top to bottom
        TtoB_LtoR   // top to bottom, then left to right
    }

    public enum ScrollDirection
    {
        locked,
        horizontal,
        vertical
    }

    [SerializeField]
    private bool animated_add;
    [SerializeField]
    private bool animated_remove;

    /// <summary>
    /// The x value is the gap between items along a row or between columns, and the y value is the
    /// gap between rows or between items in a column.
    /// </summary>
    [SerializeField]
    private Vector2 padding = new Vector2(0.0f, 0.0f);

    [SerializeField]
    private bool m_UseMask = true;

    [SerializeField]
    private ScrollDirection m_ScrollDirection = ScrollDirection.horizontal;

    [SerializeField]
    private FillType m_FillType;
    /// <summary>
    /// The most items per row (row fill) or per column (column fill) before wrapping. A value of 0
    /// or less turns this limit off.
    /// </summary>
    [SerializeField]
    private int m_LineClamp;
    /// <summary>
    /// Used by row fill only: a row wraps when the next item would reach this object's own width.
    /// </summary>
    [SerializeField]
    private bool m_ParentRectLineClamp;

    private Mask m_Mask;
    private ScrollRect m_ScrollRect;
    private RectTransform m_ContentBox;

    [SerializeField]
    private List<RectTransform> contentList = new List<RectTransform>();
    private RectTransform m_RectTransform;

    private bool m_Initialized;

    public void AddItem(RectTransform rt)
    {
        Initialize();
        rt.SetParent(m_ContentBox, false);
        SyncAnchorPoints(rt);

        contentList.Add(rt);
        Sort(animated_add);
    }

    public void RemoveItem(RectTransform rt)
    {
       	Initialize();
        // Removes only the first matching entry. The object is destroyed whether or not it was
        // found in the list.
        for (int i = 0; i < contentList.Count; ++i)
        {
            if (contentList[i] == rt)
            {
                contentList.RemoveAt(i);
                break;
            }
        }

        Destroy(rt.gameObject);
        Sort(animated_remove);
    }

    public void RemoveItem(int index)
    {
       	Initialize();
        // An out-of-range index throws from the list indexer before anything is removed.
        Destroy(contentList[index].gameObject);
        contentList.RemoveAt(index);
        Sort(animated_remove);
    }

    public void Clear()
    {
        Initialize();
        // Sort is not called here, so the content box keeps its last size, and Destroy only takes
        // effect at the end of the frame.
        for (int i = 0; i < contentList.Count; ++i)
        {
            Destroy(contentList[i].gameObject);
        }
        contentList.Clear();
    }

    public RectTransform GetItem(int i)
    {
        Initialize();
        // Returns null for any index outside 0..Count-1 instead of throwing.
        if (contentList != null && contentList.Count > 0 && i >= 0 && contentList.Count > i)
        {
            return contentList[i];
        }
        return null;
    }

    public int GetCount()
    {
        if (contentList != null)
        {
            return contentList.Count;
        }
        return 0;
    }

    public void AddValueChangedListener(Action<Vector2> listener)
    {
        // Initializes first so a listener can be added before Awake, like the mutators.
        Initialize();
        m_ScrollRect.onValueChanged.AddListener((vec) =>
        {
            listener(vec);
        });
    }

    public Vector2 GetPadding()
    {
        return padding;
    }

    /// <summary>
    /// Uses m_ScrollRect directly, so it needs Initialize to have run already, for example through
    /// Awake or a mutator.
    /// </summary>
    public void ScrollToNormalized(Vector2 pos)
    {
        m_ScrollRect.horizontalNormalizedPosition = pos.x;
        m_ScrollRect.verticalNormalizedPosition = pos.y;
    }

    public void ScrollToIndex(int i)
    {
        if (i < 0 || i >= GetCount())
            return;
        
        // Maps the index to a reversed fraction: item 2 of 10 gives 0.8; the horizontal branch
        // flips it back and subtracts half the view-to-content width ratio.
        float normVal = Mathf.Clamp(1 - (float)i / (float)GetCount(), 0f, 1f);
        if (m_ScrollDirection == ScrollDirection.horizontal)
        {
            // Example: item 2 of 10 gives 0.8, which flips back to 0.2. With a 200-wide view and
            // 1000-wide content, 0.2 - 0.1 gives a position of 0.1.
            normVal = Mathf.Clamp01(1f - normVal - GetComponent<RectTransform>().sizeDelta.x / m_ContentBox.sizeDelta.x * 0.5f);
            
            m_ScrollRect.horizontalNormalizedPosition = normVal;
        }
        else if (m_ScrollDirection == ScrollDirection.vertical)
        {
            float actualContentHeight = m_ContentBox.sizeDelta.y;
            
            RectTransform itemRect = contentList[i];
            float itemHeight = itemRect.rect.size.y;
            // Item y positions are negative going down from the top, so this subtracts the item's
            // depth from the content height and then pulls back one and a half item heights.
            normVal = actualContentHeight - -(itemRect.localPosition.y) - itemHeight * 1.5f;

            float scrollHeight = GetComponent<RectTransform>().rect.size.y;
            normVal -= scrollHeight * 0.5f;

            float maxFurthestVertScrollPosition = actualContentHeight - scrollHeight;
            // Divides by the scrollable range. Example: content 1000, item at y -400, item height
            // 100 and view height 300 give 1000 - 400 - 150 - 150 = 300, and 300 / 700 ≈ 0.43.
            normVal = normVal / maxFurthestVertScrollPosition;

            m_ScrollRect.verticalNormalizedPosition = normVal;
        }
    }

    public RectTransform GetContentBox()
    {
        return m_ContentBox;
    }

    public void SetContentBoxScale(Vector3 aScale)
    {
        if (m_ContentBox != null)
            m_ContentBox.localScale = aScale;
    }

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Does its work only once. Every public mutator calls it so the content box and ScrollRect
    /// exist before they are used.
    /// </summary>
    private void Initialize()
    {
        if (m_Initialized) return;

        m_RectTransform = GetComponent<RectTransform>();

        // create child content box to serve as a layout anchor
        GameObject g = new GameObject("contentBox");
        m_ContentBox = g.AddComponent<RectTransform>();
        m_ContentBox.SetParent(m_RectTransform);
        
        // Sets a top-left pivot and anchor, so the zero position below pins the box to this
        // object's top-left corner.
        SyncAnchorPoints(m_ContentBox);

        m_ContentBox.localPosition = Vector3.zero;
        m_ContentBox.anchoredPosition = Vector2.zero;
        m_ContentBox.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_ContentBox.localEulerAngles = Vector3.zero;

        // Add Image to ScrollBox
        if (m_RectTransform.gameObject.GetComponent<Image>() == null)
        {
            // Mask clips through a Graphic on the same object, so an Image is made sure to exist.
            m_RectTransform.gameObject.AddComponent<Image>();
        }

        if (m_UseMask)
        {
            // Get and Add Mask to ScrollBox
            m_Mask = m_RectTransform.gameObject.GetComponent<Mask>();
            if (m_Mask == null)
            {
                m_Mask = m_RectTransform.gameObject.AddComponent<Mask>();
            }

            Image image = m_Mask.gameObject.GetComponent<Image>();
            // Clips children without drawing the Image itself.
            m_Mask.showMaskGraphic = false;
        }
        else
        {
            // Without a mask the Image stays on the object but is made fully transparent.
            GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        }
        
        // Add and config the ScrollRect
        m_ScrollRect = m_RectTransform.gameObject.GetComponent<ScrollRect>();
        if (m_ScrollRect == null)
        {
            m_ScrollRect = m_RectTransform.gameObject.AddComponent<ScrollRect>();
        }
        m_ScrollRect.content = m_ContentBox;
        m_ScrollRect.horizontal = m_ScrollDirection == ScrollDirection.horizontal;
        // A locked direction turns off both axes.
        m_ScrollRect.vertical = m_ScrollDirection == ScrollDirection.vertical;

        m_Initialized = true;

        if (contentInsets == null)
            contentInsets = new RectOffset(0, 0, 0, 0);
    }

    /// <summary>
    /// Works out positions in content-box space, starting at the top-left inset with y growing
    /// negative downward. When animated, each item tweens to its slot over 0.35 s, while the box is
    /// resized at once.
    /// </summary>
    public void Sort(bool animated)
    {
        if (contentList == null || contentList.Count <= 0)
            return;

        RectTransform rt = null;
        if (GetComponent<RectTransform>() != null)
        {
            rt = GetComponent<RectTransform>();
        }
        // This object's RectTransform is read only for the width check in row fill.
        if (rt == null) return;

        Vector2 contentBoxSize = Vector2.zero;
        Vector2 itemPos = new Vector2(contentInsets.left, -contentInsets.top);

        int itemsPerLine = 0;
        float lineHeight = 0f;

        for (int i = 0; i < contentList.Count; ++i)
        {
            Vector2 itemDim = contentList[i].sizeDelta;

            if(m_FillType == FillType.TtoB_LtoR)
            {
                if(m_LineClamp > 0 && itemsPerLine >= m_LineClamp)
                {
                    // Column wrap: x moves right by the current item's scaled width plus padding,
                    // and y returns to 0.
                    itemPos.x += (itemDim.x * contentList[i].localScale.x) + padding.x;
                    itemPos.y = 0;
                    itemsPerLine = 0;
                }

                if (!animated)
                {
                    contentList[i].anchoredPosition = itemPos;
                }
                else
                {
                    contentList[i].DOAnchorPos(itemPos, 0.35f, false);
                }

                // The vertical step uses the unscaled height, unlike the horizontal step.
                itemPos = new Vector2(itemPos.x, itemPos.y - contentList[i].sizeDelta.y - padding.y);
            }
            else if(m_FillType == FillType.LtoR_TtoB)
            {
                float itemScaledSizeX = (contentList[i].sizeDelta.x * contentList[i].localScale.x) + padding.x;

                // Example: with a clamp of 3, the fourth item starts a new row. With the
                // parent-width clamp, x 180 plus an item step of 50 is at least a width of 220, so
                // the item wraps.
                bool shouldWrapItem = ((m_LineClamp > 0) && (itemsPerLine >= m_LineClamp)) || (m_ParentRectLineClamp && (itemPos.x + itemScaledSizeX >= rt.rect.width));
                if (shouldWrapItem)
                {
                    itemPos.x = contentInsets.left;
                    // The next row drops by the tallest scaled item of the row that has just
                    // ended.
                    itemPos.y -= lineHeight + padding.y;
                    lineHeight = 0;
                    itemsPerLine = 0;
                }

                lineHeight = Mathf.Max(lineHeight, itemDim.y * contentList[i].localScale.y);

                if (!animated)
                {
                    contentList[i].anchoredPosition = itemPos;
                }
                else
                {
                    contentList[i].DOAnchorPos(itemPos, 0.35f, false);
                }
                
                itemPos.x += itemScaledSizeX;
            }

            // update contentBox dimensions
            // Column fill has not moved x past the current column, so its width is added here.
            float itemRight = m_FillType == FillType.TtoB_LtoR ? itemPos.x + itemDim.x * contentList[i].localScale.x : itemPos.x;
            // Keeps the largest positive right edge or the most negative one, depending on the
            // sign of itemRight.
            if((itemRight > 0.0f && itemRight > contentBoxSize.x) || (itemRight < 0.0f && itemRight < contentBoxSize.x))
                contentBoxSize.x = itemRight;
            // Height is the furthest line start plus the current item's height, and only grows
            // when that bottom goes lower.
            float itemBottom = Mathf.Abs(itemPos.y) + Mathf.Abs(itemDim.y);
            if(itemBottom > contentBoxSize.y)
                contentBoxSize.y = itemBottom;

            itemsPerLine++;
        }
        
        // apply insets
        contentBoxSize.x += contentInsets.right;
        contentBoxSize.y += contentInsets.bottom;

        //Set ContentBox Dimensions
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentBoxSize.x);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentBoxSize.y);

    }

   /// <summary>
   /// Puts the anchors and pivot at the top-left corner and clears position and rotation, which
   /// makes the anchoredPosition values set by Sort offsets from that corner.
   /// </summary>
   private void SyncAnchorPoints(RectTransform rt)
    {
        rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
        rt.anchorMax = new Vector2(0,1);
        rt.anchorMin = new Vector2(0,1);
        rt.pivot = new Vector2(0,1);

    }
}

/// <summary>
/// Links an external list item object with its RectTransform and its DataSourceInternal.
/// </summary>
internal class ListItemInternal
{
    public object externalListItem;
    public RectTransform rectTransform;
    public DataSourceInternal dataSource;

    /// <summary>
    /// Hides the object instead of destroying it and drops only the data source. externalListItem
    /// and rectTransform stay set.
    /// </summary>
    public void CleanUp()
    {
        if(rectTransform != null)
            rectTransform.gameObject.SetActive(false);

        dataSource = null;
    }
}
