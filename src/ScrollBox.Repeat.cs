/*
 * Lays out a list of RectTransform entries inside a generated content box under a Unity
 * ScrollRect, and lets callers add, remove, clear, look up and scroll to them. Initialize builds
 * the content box, Image, optional Mask and ScrollRect once, and most public methods call it first
 * so they work even before Awake. Adding or removing an entry changes contentList and then calls
 * Sort, which places every entry by the fill type, optionally tweened with DOTween, and resizes
 * the content box to fit. Entries and the content box share a top-left anchor and pivot, so x
 * grows rightwards and y grows downwards as negative values.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public partial class ScrollBox : MonoBehaviour {

    public void AddItem(RectTransform rt) 
    {      
        Initialize();
        // Passing false keeps the entry's local values instead of its world position, and the
        // top-left anchoring that follows makes Sort's anchoredPosition values measure from the
        // content box's top-left corner.
        rt.SetParent(this.m_ContentBox, false);
        this.SyncAnchorPoints(rt);
        contentList.Add(rt);
        this.Sort(animated_add);
    }

    public void RemoveItem(RectTransform rt) 
    {
        Initialize();
        // Only the first matching entry is removed, and the GameObject is destroyed whether or not
        // it was found.
        for (int i = 0; i < contentList.Count; i++) {
            if (contentList[i] == rt) {
                contentList.RemoveAt(i);
                break;
            }
        }
         
        GameObject.Destroy(rt.gameObject);
        this.Sort(animated_remove);
    }

    public void RemoveItem(int index) 
    {
        Initialize();
        // An index outside 0..Count-1 throws from the list indexer before anything is destroyed.
        GameObject.Destroy(contentList[index].gameObject);
        contentList.RemoveAt(index);
        Sort(animated_remove);
    }

    public void Clear() 
    {
        Initialize();
        for (int i = 0; i < contentList.Count; i++) {
            GameObject.Destroy(contentList[i].gameObject);
        }
        // Sort is not called here, so the content box keeps its last size.
        contentList.Clear();
    }

    public RectTransform GetItem(int i) {
        Initialize();
        // Returns null when the list is empty or i is at or past Count.
        if (contentList != null && contentList.Count > 0 && contentList.Count > i) 
        {
            return contentList[i];
        }
        else 
        {
            return null;
        }
    }
    
    public int GetCount() 
    {
        if (contentList != null) 
        {
            return contentList.Count;
        }
        return 0;
    }

    public void AddValueChangedListener(System.Action<Vector2> listener) 
    {
        Initialize();
        // Each call adds a new wrapping lambda to onValueChanged.
        m_ScrollRect.onValueChanged.AddListener((Vector2 vec) => {
            listener(vec);
        });
    }

    public Vector2 GetPadding() 
    {
        return padding;
    }

    public void ScrollToNormalized(Vector2 pos) 
    {
        // This does not call Initialize, so it needs m_ScrollRect to have been set up already, as
        // Awake does.
        m_ScrollRect.horizontalNormalizedPosition = pos.x;
        m_ScrollRect.verticalNormalizedPosition = pos.y;
    }

    public void ScrollToIndex(int i) 
    {
        if (i < 0 || i >= GetCount()) {
            return;
        }
        // Offset is the fraction of the list after the entry, so entry 2 of 10 gives 0.8;
        // horizontally the fraction before the entry is used instead, less half the
        // viewport-to-content width ratio, kept within 0..1.
        float offset = Mathf.Clamp((1 - (i / (float)GetCount())), 0, 1);

        if (m_ScrollDirection == ScrollDirection.horizontal) {
            // Example: entry 2 of 10 gives 0.8, so 1 - 0.8 = 0.2; a 300-wide viewport over
            // 1000-wide content subtracts 0.15, leaving 0.05.
            offset = Mathf.Clamp01((1 - offset) - ((GetComponent<RectTransform>().sizeDelta.x / m_ContentBox.sizeDelta.x) / 2));
            m_ScrollRect.horizontalNormalizedPosition = offset;
        }
        else if (m_ScrollDirection == ScrollDirection.vertical) {
            float width = m_ContentBox.sizeDelta.y;
            RectTransform elem = contentList[i];
            float w = elem.rect.size.y;
            // width - -(y) is width + y, and y is negative below the top. Example: content 1000,
            // entry at -200 and 100 tall gives 1000 - 200 - 150 = 650; a 300 viewport makes it 650
            // - 150 = 500, and 500 / 700 ≈ 0.71.
            offset = width - -(elem.localPosition.y) - (w * 1.5f);

            float myWidth = GetComponent<RectTransform>().rect.size.y;
            offset = offset - (myWidth / 2.0f);
            float boxwidth = (width - myWidth);
            offset = offset / boxwidth;
            m_ScrollRect.verticalNormalizedPosition = offset;
        }
    }

    public RectTransform GetContentBox() 
    {
        return m_ContentBox;
    }

    public void SetContentBoxScale(Vector3 aScale) 
    {
        if (m_ContentBox != null) 
        {
            m_ContentBox.localScale = aScale;
        }
    }

    void Awake() 
    {
        Initialize();
    }

    void Initialize() 
    {
        if (m_Initialized) {
            return;
        }
        this.m_RectTransform = this.GetComponent<RectTransform>();
        GameObject contentBoxGo = new GameObject("contentBox");
        m_ContentBox = contentBoxGo.AddComponent<RectTransform>();
        // Parenting keeps world position here, so the local position, anchored position, scale and
        // rotation are reset just below.
        m_ContentBox.SetParent(this.m_RectTransform);
        this.SyncAnchorPoints(m_ContentBox);
        m_ContentBox.localPosition = Vector3.zero;
        m_ContentBox.anchoredPosition = Vector2.zero;
        m_ContentBox.localScale = new Vector3(1, 1, 1);
        m_ContentBox.localEulerAngles = Vector3.zero;

        // The Image gives the Mask a graphic and gives the ScrollRect a raycast target for
        // dragging; without a mask it is made fully transparent.
        if (m_RectTransform.gameObject.GetComponent<Image>() == null) {
            m_RectTransform.gameObject.AddComponent<Image>();
        }

        if (m_UseMask) {
            m_Mask = m_RectTransform.gameObject.GetComponent<Mask>();
            if (m_Mask == null) {
                m_Mask = m_RectTransform.gameObject.AddComponent<Mask>();
            }
            m_Mask.showMaskGraphic = false;
        }
        else {
            GetComponent<Image>().color = new Color(1, 1, 1, 0);
        }

        m_ScrollRect = m_RectTransform.gameObject.GetComponent<ScrollRect>();
        if (m_ScrollRect == null) {
            m_ScrollRect = m_RectTransform.gameObject.AddComponent<ScrollRect>();
        }

        m_ScrollRect.content = m_ContentBox;
        // Any other direction value turns off scrolling on both axes.
        m_ScrollRect.horizontal = (m_ScrollDirection == ScrollDirection.horizontal);
        m_ScrollRect.vertical = (m_ScrollDirection == ScrollDirection.vertical);

        m_Initialized = true;

        // contentInsets is read by Sort, so it gets a zero default here.
        if (contentInsets == null) {
            contentInsets = new RectOffset(0, 0, 0, 0);
        }
    }

    public void Sort(bool animated) 
    {
        // An empty list returns before resizing, so the content box keeps its previous size.
        if (contentList == null || contentList.Count <= 0) {
            return;
        }
        RectTransform parent = null;
        if (this.GetComponent<RectTransform>() != null) {
            parent = this.GetComponent<RectTransform>();
        }
        if (parent == null) {
            return;
        }
        
        Vector2 maxSize = Vector2.zero;
        // Left and top insets are applied at the start; right and bottom are added to the total
        // afterwards.
        Vector2 position = new Vector2(contentInsets.left, -contentInsets.top);
        int clamp_index = 0;

        float maxY = 0;
        for (int i = 0; i < contentList.Count; i++) {
            Vector2 elemsize = contentList[i].sizeDelta;
            switch (this.m_FillType) 
            {
                case FillType.TtoB_LtoR:
                    // Fills columns top to bottom. With a clamp of 3 and entries 50 tall with a
                    // padding of 10, the entries land at y 0, -60 and -120; the fourth moves right
                    // by its own scaled width plus padding and returns to y 0.
                    if ((m_LineClamp > 0 && m_LineClamp <= clamp_index)) 
                    {
                        position.x += elemsize.x * contentList[i].localScale.x + padding.x;
                        position.y = 0;
                        clamp_index = 0;
                    }

                    if (!animated) {
                        contentList[i].anchoredPosition = position;
                    }
                    else {
                        // The tween moves entries over 0.35 seconds, while the content size below
                        // is computed at once from the target positions.
                        contentList[i].DOAnchorPos(position, 0.35f);
                    }
                    position.y -= (contentList[i].sizeDelta.y + padding.y);
                    break;

                case FillType.LtoR_TtoB:
                    float currX = contentList[i].sizeDelta.x * contentList[i].localScale.x + padding.x;
                    // Fills rows left to right, wrapping after m_LineClamp entries or, with
                    // m_ParentRectLineClamp set, when this entry would reach the parent's width.
                    if ((m_LineClamp > 0 && m_LineClamp <= clamp_index) ||
                        (m_ParentRectLineClamp && position.x + currX >= parent.rect.width)) 
                    {
                        position.x = contentInsets.left;
                        position.y -= (maxY + padding.y);
                        maxY = 0;
                        clamp_index = 0;
                    }

                    // This runs after any wrap, so maxY holds the tallest scaled entry of the
                    // current row, and the next wrap drops by that height plus padding.
                    maxY = Mathf.Max(maxY, elemsize.y * contentList[i].localScale.y);
                    if (!animated) {
                        contentList[i].anchoredPosition = position;
                    }
                    else {
                        contentList[i].DOAnchorPos(position, 0.35f);
                    }
                    position.x += currX;
                    break;
            }
           
            // In row fill, x has already moved past the entry; in column fill, x is the entry's
            // left edge, so its scaled width is added.
            float reachX = position.x + (m_FillType == FillType.TtoB_LtoR ? elemsize.x * contentList[i].localScale.x : 0);
            if ((reachX > 0 && reachX > maxSize.x) ||
                (reachX < 0 && reachX < maxSize.x)) {
                maxSize.x = reachX;
            }
            
            float reachY = Mathf.Abs(position.y) + Mathf.Abs(elemsize.y);
            if (reachY > maxSize.y) {
                // Height is the distance reached plus this entry's height, and grows whenever
                // that bottom goes lower.
                maxSize.y = reachY;
            }
            // Counts the entries placed in the current line, and is reset to 0 on each wrap.
            clamp_index++;
        }

        maxSize.x += contentInsets.right;
        maxSize.y += contentInsets.bottom;

        // With the anchors collapsed at the top-left, this sets sizeDelta, which ScrollToIndex
        // reads back.
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxSize.x);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, maxSize.y);
    }

    void SyncAnchorPoints(RectTransform rt) 
    {
        rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
        // Anchors and pivot at the top-left corner make anchoredPosition an offset from the
        // parent's top-left, with negative y going down.
        rt.anchorMax = new Vector2(0f, 1f);
        rt.anchorMin = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
    }
}
