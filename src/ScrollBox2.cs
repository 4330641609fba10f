/*
 * Keeps an ordered list of data entries, lays them out in a vertical, horizontal or grid
 * arrangement inside a scrolling content box, and creates or reuses prefab views only for entries
 * whose rectangles overlap the viewport. Changes to the list (add, insert, remove, filter) run the
 * same pipeline. CalculatePositionsAndContentSize assigns content-space positions and resizes the
 * content box, UpdateAndClearIndices recomputes the visible index set and releases entries that
 * left it, and UpdateVisiblePositions binds or moves views for the visible ones. Scrolling reaches
 * OnScroll, which turns the ScrollRect's normalized position into m_ContentOffset, repeats the
 * visibility pass and reports the entry nearest the viewport center through onScroll. Views are
 * pooled per data type. While an animated sort runs, m_Sorting makes Update, OnScroll and many
 * mutating calls return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <inheritdoc />
/// <summary>
/// ScrollBox V.2 Reimplementation
/// </summary>
public partial class ScrollBox2 : MonoBehaviour
{
    /// <summary>
    /// Chooses the placement rule used by CalculatePositionsAndContentSize and the axes that
    /// EnableScrolling turns on; Grid also depends on m_Columns and m_ScrollDirection.
    /// </summary>
    [Serializable]
    public enum LayoutType
    {
        Vertical = 0,
        Horizontal = 1,
        Grid = 2
    }

    /// <summary>
    /// DoScroll raises this with the visible entry whose stored top-left position lies closest to
    /// the viewport center; it is not raised when no entry is visible or no handler is attached.
    /// </summary>
    public delegate void OnScrollDelegate(ScrollBox2DataSource datum);
    public event OnScrollDelegate onScroll;

    public Vector2 contentSize { get { return m_ContentSize; } }
    public Vector2 contentBoxSize { get { return m_ContentBoxSize; } }
    public LayoutType layoutType { get { return m_LayoutType; } }
    /// <summary>
    /// Vertical and Horizontal layouts always report their own axis; only Grid returns the
    /// configured m_ScrollDirection.
    /// </summary>
    public Direction scrollDirection
    {
        get
        {
            switch (m_LayoutType)
            {
                case LayoutType.Vertical:
                    return Direction.Vertical;
                case LayoutType.Horizontal:
                    return Direction.Horizontal;
                default:
                    return m_ScrollDirection;
            }
        }
    }
    public Vector2 spacing { get { return m_Spacing; } }
    public ScrollRect scrollRect { get { return m_ScrollRect; } }

    /// <summary>
    /// Initialize guards itself with m_Initialized, so the calls from AddItem, AddItems and Clear
    /// made before or after Awake set things up only once.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    private void Update()
    {
        // The sort coroutine owns every view position while it runs, so per-frame relayout and
        // entry animation are skipped until it finishes.
        if (m_Sorting)
        {
            return;
        }

        // The whole Rect is compared, so a change in either viewport size or offset triggers the
        // refresh; stored positions are in content space and do not depend on the viewport, so
        // only visibility and view placement are redone.
        if (m_LastViewportSize != m_RectTransform.rect)
        {
            m_LastViewportSize = m_RectTransform.rect;
            UpdateAndClearIndices();
            UpdateVisiblePositions();
        }

        //animate items coming in
        foreach (var itemList in m_ScrollBoxItems.Values)
        {
            foreach (var listItem in itemList)
            {
                if (listItem.dataSource != null)
                {
                    var lastInternal = listItem.dataSource;
                    if (lastInternal.animated)
                    {
                        // Position of this entry within its batch: entries added by one AddItems
                        // call share one timeAdded, so for four items appended after six existing
                        // ones this gives 6 - 6 = 0 up to 9 - 6 = 3.
                        var dataIndex = m_Data.IndexOf(lastInternal) - m_Data.FindIndex(d => d.timeAdded == lastInternal.timeAdded);
                        // Normalizes the batch position to 0..1 using the size of the most recent
                        // add; with m_LastCountAdded = 4 the third item gets 2 / 3, and a single
                        // added item always gets 0.
                        var perItemAnimationOffset = m_LastCountAdded <= 1 ? 0 : (float) dataIndex / (m_LastCountAdded - 1);
                        // The total spread grows with the whole list length, not with the batch
                        // size.
                        var spreadDuration = m_DurationToFillPerElement * m_Data.Count;
                        // The exponent bends how start times are spread: with
                        // m_AnimationSpreadCurve = 2 an item at 0.5 of the batch starts at 0.25 of
                        // the spread, so starts bunch toward the beginning.
                        var effectiveAnimationOffset = Mathf.Pow(perItemAnimationOffset, m_AnimationSpreadCurve) * spreadDuration;
                        var timeStart = lastInternal.timeAdded + effectiveAnimationOffset;
                        // Negative ratios before the item's start clamp to 0 and ratios past
                        // m_SlamDownAnimationDuration clamp to 1, so the item sits at scale 2 and
                        // alpha 0 until it starts, then shrinks to 1 while fading in.
                        var lerp = Mathf.Clamp01((Time.time - timeStart) / m_SlamDownAnimationDuration);
                        var scale = Mathf.Lerp(2,1,lerp);
                        listItem.rectTransform.localScale = Vector3.one * scale;

                        var opacity = Mathf.Lerp(0, 1, lerp);
                        // The callback sets the alpha of any CanvasRenderer on each transform it
                        // receives, so child graphics fade together with the item.
                        listItem.rectTransform.ApplyRecursively(t =>
                        {
                            CanvasRenderer canvasRenderer = t.GetComponent<CanvasRenderer>();

                            if (canvasRenderer != null)
                            {
                                canvasRenderer.SetAlpha(opacity);
                            }
                        });

                        // Exact equality is reliable here because Clamp01 returns exactly 1 for
                        // any ratio at or above 1; clearing the flag leaves the view at scale 1
                        // and full alpha and stops further per-frame work on it.
                        if (lerp == 1)
                        {
                            lastInternal.animated = false;
                        }
                    }
                }
            }
        }
    }

    private void OnEnable()
    {
        // Awake runs before OnEnable, so Initialize has already assigned m_ScrollRect; removing
        // the listener on disable keeps a disabled box from reacting to scroll events.
        m_ScrollRect.onValueChanged.AddListener(OnScroll);
    }

    private void OnDisable()
    {
        m_ScrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    /// <summary>
    /// Runs the full layout and visibility pipeline and then DoScroll, which also raises onScroll
    /// with the entry nearest the center.
    /// </summary>
    public void Rebuild()
    {
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
        DoScroll();
    }

    /// <summary>
    /// Calls Initialize so it works before Awake; the prefab is stored per runtime data type and
    /// replaces any earlier prefab for that type, while already pooled views keep the prefab they
    /// were made from.
    /// </summary>
    public void AddItem<T>(T data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        Initialize();
        // The as-cast gives null unless the data also implements ScrollBox2SizeOverride; a null
        // override means the entry uses m_ContentSize.
        var newDataSource = new DataSourceInternal { externalData = data, sizeOverride = (object) data as ScrollBox2SizeOverride };
        newDataSource.timeAdded = Time.time;
        newDataSource.animated = animated;
        m_Data.Add(newDataSource);
        m_Prefabs[data.GetType()] = prefab;
        // Resets the batch size that Update uses to spread the entry animation.
        m_LastCountAdded = 1;
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// Every entry gets the same timestamp, which is what lets Update treat them as one batch; an
    /// empty or null list returns before anything changes.
    /// </summary>
    public void AddItems<T>(List<T> data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        Initialize();

        if (data == null || data.Count == 0)
        {
            return;
        }

        if (m_Sorting)
        {
            return;
        }

        var now = Time.time;
        foreach (var datum in data)
        {
            var newDataSource = new DataSourceInternal { externalData = datum, sizeOverride = (object) datum as ScrollBox2SizeOverride };
            newDataSource.timeAdded = now;
            newDataSource.animated = animated;
            m_Data.Add(newDataSource);
        }

        // Only the first element's runtime type is registered, so elements of another runtime type
        // need a prefab registered by an earlier call.
        m_Prefabs[data[0].GetType()] = prefab;
        m_LastCountAdded = data.Count;
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// An index equal to Count appends; anything outside 0..Count is logged and ignored.
    /// </summary>
    public void Insert<T>(int index, T data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        if (data == null)
        {
            return;
        }

        if (m_Sorting)
        {
            return;
        }

        if (index < 0 || index > m_Data.Count)
        {
            Debug.LogErrorFormat("Index out of range when trying to insert. Index: {0}, Count: {1}", index, m_Data.Count);
            return;
        }

        var newDataSource = new DataSourceInternal { externalData = data, sizeOverride = (object) data as ScrollBox2SizeOverride };
        newDataSource.timeAdded = Time.time;
        newDataSource.animated = animated;
        m_Data.Insert(index, newDataSource);
        m_Prefabs[data.GetType()] = prefab;
        m_LastCountAdded = 1;
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// The sequence is enumerated once; Time.time does not change within a frame, so all inserted
    /// entries share a batch timestamp, and each element's runtime type is mapped to the prefab.
    /// </summary>
    public void InsertRange<T>(int index, IEnumerable<T> data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        if (data == null)
        {
            return;
        }

        if (m_Sorting)
        {
            return;
        }

        if (index < 0 || index > m_Data.Count)
        {
            Debug.LogErrorFormat("Index out of range when trying to insert. Index: {0}, Count: {1}", index, m_Data.Count);
            return;
        }

        var newDataSources = new List<DataSourceInternal>();
        var count = 0;
        foreach (var datum in data)
        {
            var newDataSource = new DataSourceInternal { externalData = datum, sizeOverride = (object) datum as ScrollBox2SizeOverride };
            newDataSource.timeAdded = Time.time;
            newDataSource.animated = animated;
            newDataSources.Add(newDataSource);
            m_Prefabs[datum.GetType()] = prefab;
            count++;
        }

        m_Data.InsertRange(index, newDataSources);
        m_LastCountAdded = count;
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// Removes only the first matching entry; when nothing matches FindIndex gives -1, which
    /// RemoveAt ignores.
    /// </summary>
    public void Remove(Predicate<ScrollBox2DataSource> predicate)
    {
        if (predicate == null || m_Sorting)
        {
            return;
        }

        var index = m_Data.FindIndex(match => predicate.Invoke(match.externalData));
        RemoveAt(index);
    }

    public void Remove<T>(Predicate<T> predicate) where T : ScrollBox2DataSource
    {
        if (predicate == null || m_Sorting)
        {
            return;
        }

        // Entries whose data is not a T fail the cast, which is caught and counted as no match.
        var index = m_Data.FindIndex(match =>
        {
            try
            {
                var matchAsT = (T) match.externalData;
                return predicate.Invoke(matchAsT);
            }
            catch
            {
                return false;
            }
        });
        RemoveAt(index);
    }

    /// <summary>
    /// Every view is released before removal because indices shift afterward and the visible set
    /// would otherwise point at different entries; the pipeline then rebuilds visibility from an
    /// empty set.
    /// </summary>
    public void RemoveAll(Predicate<ScrollBox2DataSource> predicate)
    {
        if (predicate == null || m_Sorting)
        {
            return;
        }

        CleanUpAllListItems();
        m_Data.RemoveAll(match => predicate.Invoke(match.externalData));
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    public void RemoveAll<T>(Predicate<T> predicate) where T : ScrollBox2DataSource
    {
        if (predicate == null || m_Sorting)
        {
            return;
        }

        CleanUpAllListItems();
        m_Data.RemoveAll(match =>
        {
            try
            {
                var matchAsT = (T) match.externalData;
                return predicate.Invoke(matchAsT);
            }
            catch
            {
                return false;
            }
        });
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// Out-of-range indices are ignored silently; the removed entry's view is released before the
    /// entry leaves the list.
    /// </summary>
    public void RemoveAt(int index)
    {
        if (m_Sorting)
        {
            return;
        }
        
        if (m_Data != null && index >= 0 && index < m_Data.Count)
        {
            m_Data[index].CleanUp();
            m_Data.RemoveAt(index);
            m_VisibleIndices.Remove(index);
            
            CalculatePositionsAndContentSize();
            UpdateAndClearIndices();
            UpdateVisiblePositions();
        }
    }

    /// <summary>
    /// Matches by reference, skips data not in the list, and recomputes layout once after the whole
    /// loop even if nothing was removed.
    /// </summary>
    public void RemoveMultiple(IEnumerable<ScrollBox2DataSource> data)
    {
        foreach (var datum in data)
        {
            var index = m_Data.FindIndex(match => ReferenceEquals(match.externalData, datum));
            if (index >= 0)
            {
                m_Data[index].CleanUp();
                m_Data.RemoveAt(index);
                m_VisibleIndices.Remove(index);
            }
        }
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// Unlike the remove methods, this destroys every pooled view GameObject and empties the pool,
    /// then shrinks the content box to the padding size; the filter stays in place.
    /// </summary>
    public void Clear()
    {
        Initialize();

        // Return all items that might have data sources
        for (var i = 0; i < m_Data.Count; ++i)
        {
            m_Data[i].CleanUp();
        }

        m_Data.Clear();
        foreach (var scrollBoxItem in m_ScrollBoxItems.Values)
        {
            if (scrollBoxItem != null)
            {
                foreach (var pooledItem in scrollBoxItem)
                {
                    if (pooledItem != null && pooledItem.rectTransform != null)
                    {
                        Destroy(pooledItem.rectTransform.gameObject);
                    }
                }
                scrollBoxItem.Clear();
            }
        }
        m_ScrollBoxItems.Clear();
        m_VisibleIndices.Clear();

        CalculatePositionsAndContentSize();
    }

    /// <summary>
    /// Reorders by comparing the external data with List.Sort, which is not stable, then releases
    /// all views; UpdateVisible rebinds the visible entries through DoScroll and raises onScroll.
    /// </summary>
    public void Sort(Comparison<ScrollBox2DataSource> comparison)
    {
        if (m_Sorting)
        {
            return;
        }

        m_Data.Sort((x, y) => comparison.Invoke(x.externalData, y.externalData));
        CalculatePositionsAndContentSize();
        CleanUpAllListItems();
        UpdateVisible();
    }

    /// <summary>
    /// The coroutine needs this component's GameObject active; onComplete runs only after the
    /// animation ends.
    /// </summary>
    public void SortAnimated(Comparison<ScrollBox2DataSource> comparison, Action onComplete)
    {
        if (m_Sorting)
        {
            return;
        }

        StartCoroutine(AnimatedSortCoroutine(comparison, onComplete));
    }

    /// <summary>
    /// A null filter shows every entry; filtered-out entries get a null position, which makes
    /// GetVisibleIndices skip them.
    /// </summary>
    public void ApplyFilter(Func<ScrollBox2DataSource, bool> filter)
    {
        m_FilterFunction = filter;

        // These both need to be updated as since we are rebuilding the entire list, the visibility of each item could be wrong
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    public void ClearFilter()
    {
        ApplyFilter(null);
    }

    /// <summary>
    /// Only the vertical layout moves the view; other layouts log a warning but still refresh
    /// visibility.
    /// </summary>
    public void ScrollToIndex(int index)
    {
        if (m_Data == null || m_Data.Count <= index)
        {
            Debug.LogError("Attempting to scroll to a ScrollBox2 index of data that doesn't exist, or index " + index + " is out of range");
            return;
        }

        if (m_Sorting)
        {
            return;
        }

        var adjustedIndex = 0;
        for (var i = 0; i < index; ++i)
        {
            if (m_Data[i].position != null)
            {
                ++adjustedIndex;
            }
        }

        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
                var destination = m_ContentBoxSize.y - m_Data[index].position.Value.y - m_ContentSize.y;
                var currentTopOffsetFromZero = Mathf.Abs(m_ScrollRect.content.GetDistanceFromBottom()) + m_RectTransform.rect.height * 0.5f;
                var neededNegativeOffset = currentTopOffsetFromZero - destination;
                // Converts the pixel distance into a fraction of the scrollable range; with
                // content height 1000 and viewport 400 the range is 600, so 150 pixels becomes
                // 0.25 of normalized position.
                var neededOffsetTotalPercent = neededNegativeOffset / (m_ContentBoxSize.y - m_RectTransform.rect.height);
                // Vertical normalized position 1 is the top, so subtracting moves the view down;
                // the clamp keeps it inside 0..1.
                m_ScrollRect.verticalNormalizedPosition = Mathf.Clamp01(m_ScrollRect.verticalNormalizedPosition - neededOffsetTotalPercent);
                break;

            case LayoutType.Horizontal:
            case LayoutType.Grid:
            default:
                Debug.LogWarningFormat("ScrollToIndex not yet implemented for layout type {0}", m_LayoutType);
                break;
        }

        UpdateVisible();
    }

    /// <summary>
    /// Returns default when the index is out of range or the entry's data is not a T, because the
    /// failed cast is caught.
    /// </summary>
    public T GetData<T>(int index) where T : ScrollBox2DataSource
    {
        if (m_Data != null && index >= 0 && index < m_Data.Count)
        {
            try
            {
                return (T) m_Data[index].externalData;
            }
            catch
            {
                // ignored, return default instance
            }
        }

        return default(T);
    }

    /// <summary>
    /// An entry without a bound view throws on the access, which is caught, so in practice only
    /// currently visible entries return a view.
    /// </summary>
    public T GetListItem<T>(int index) where T : ScrollBox2ListItem
    {
        if (m_Data != null && index >= 0 && index < m_Data.Count)
        {
            try
            {
                return (T) m_Data[index].listItem.externalListItem;
            }
            catch
            {
                // ignored, return default instance
            }
        }

        return default(T);
    }

    public int GetCount()
    {
        return m_Data == null ? 0 : m_Data.Count;
    }

    /// <summary>
    /// Walks entries in list order and tests only entries that have a bound view of type T.
    /// </summary>
    public T FindListItem<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        for (var i = 0; i < m_Data.Count; ++i)
        {
            var item = GetListItem<T>(i);
            if (item != null)
            {
                if (predicate.Invoke(item))
                {
                    return item;
                }
            }
        }

        return default(T);
    }

    /// <summary>
    /// FindIndex tests only entries whose data casts to T, so the cast here cannot fail.
    /// </summary>
    public T Find<T>(Predicate<T> predicate) where T : ScrollBox2DataSource
    {
        var index = FindIndex(predicate);
        if (index != -1)
        {
            return (T) m_Data[index].externalData;
        }

        return default(T);
    }

    public ScrollBox2DataSource Find(Predicate<ScrollBox2DataSource> predicate)
    {
        var index = FindIndex(predicate);
        if (index != -1)
        {
            return m_Data[index].externalData;
        }

        return null;
    }

    public int FindIndex<T>(Predicate<T> predicate) where T : ScrollBox2DataSource
    {
        return m_Data.FindIndex(match =>
        {
            try
            {
                var matchAsT = (T) match.externalData;
                return predicate.Invoke(matchAsT);
            }
            catch
            {
                return false;
            }
        });
    }

    public int FindIndex(Predicate<ScrollBox2DataSource> predicate)
    {
        return m_Data.FindIndex(match => predicate.Invoke(match.externalData));
    }

    /// <summary>
    /// Searches views from the end of the list, so entries without a bound view count as no match.
    /// </summary>
    public T FindLast<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        var index = FindLastIndex(predicate);
        if (index != -1)
        {
            return (T) m_Data[index].listItem.externalListItem;
        }

        return default(T);
    }

    public ScrollBox2DataSource FindLast(Predicate<ScrollBox2DataSource> predicate)
    {
        var index = FindLastIndex(predicate);
        if (index != -1)
        {
            return m_Data[index].externalData;
        }

        return null;
    }

    public int FindLastIndex<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        return m_Data.FindLastIndex(match =>
        {
            try
            {
                // A list item of another type fails the cast and counts as no match.
                var matchAsT = (T) match.listItem.externalListItem;
                return predicate.Invoke(matchAsT);
            }
            catch
            {
                return false;
            }
        });
    }

    public int FindLastIndex(Predicate<ScrollBox2DataSource> predicate)
    {
        return m_Data.FindLastIndex(match => predicate.Invoke(match.externalData));
    }

    /// <summary>
    /// The predicate is evaluated on every entry, including ones hidden by the filter, and results
    /// keep list order.
    /// </summary>
    public List<ScrollBox2DataSource> FindAll(Predicate<ScrollBox2DataSource> predicate)
    {
        var data = new List<ScrollBox2DataSource>();

        for (var i = 0; i < m_Data.Count; ++i)
        {
            if (predicate.Invoke(m_Data[i].externalData))
            {
                data.Add(m_Data[i].externalData);
            }
        }

        return data;
    }

    /// <summary>
    /// Entries without a view, or whose view is not a T, throw inside the try and are skipped by
    /// the empty catch.
    /// </summary>
    public List<T> FindAll<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        var listItems = new List<T>();
        for (var i = 0; i < m_Data.Count; ++i)
        {
            try
            {
                var item = (T) m_Data[i].listItem.externalListItem;
                if (predicate.Invoke(item))
                {
                    listItems.Add(item);
                }
            }
            catch
            {
            }
        }

        return listItems;
    }

    /// <summary>
    /// Compares by reference, so an equal but distinct data object gives -1.
    /// </summary>
    public int IndexOf(ScrollBox2DataSource data)
    {
        for (var i = 0; i < m_Data.Count; ++i)
        {
            if (ReferenceEquals(m_Data[i].externalData, data))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// HashSet order is unspecified, so the action may run in any order; exceptions thrown by the
    /// action itself are swallowed along with cast failures.
    /// </summary>
    public void PerformActionOnEachVisibleData<T>(Action<T> action) where T : ScrollBox2ListItem
    {
        if (action == null)
        {
            return;
        }

        foreach (var index in m_VisibleIndices)
        {
            try
            {
                var item = (T) m_Data[index].listItem.externalListItem;
                action.Invoke(item);
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// The action runs only when the entry has a bound view; cast failures and exceptions thrown by
    /// the action are both swallowed.
    /// </summary>
    public void PerformActionOnData<T>(ScrollBox2DataSource source, Action<T> action) where T : ScrollBox2ListItem
    {
        // Null means the source is not in the list.
        var dataSource = m_Data.Find(match => ReferenceEquals(match.externalData, source));
        if (dataSource != null)
        {
            try
            {
                if (dataSource.listItem != null && dataSource.listItem.externalListItem != null)
                {
                    var item = (T) dataSource.listItem.externalListItem;
                    action.Invoke(item);
                }
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Adds an Image when missing because Mask needs a Graphic; without a mask the Image is made
    /// fully transparent.
    /// </summary>
    private void Initialize()
    {
        if (m_Initialized)
        {
            return;
        }

        m_RectTransform = GetComponent<RectTransform>();
        m_LastViewportSize = m_RectTransform.rect;

        if (m_RectTransform.gameObject.GetComponent<Image>() == null)
        {
            m_RectTransform.gameObject.AddComponent<Image>();
        }

        if (m_UseMask)
        {
            m_Mask = m_RectTransform.gameObject.GetComponent<Mask>();
            if (m_Mask == null)
            {
                m_Mask = m_RectTransform.gameObject.AddComponent<Mask>();
            }

            // Hiding the mask graphic keeps its clipping while keeping the Image itself out of
            // view.
            m_Mask.showMaskGraphic = false;
        }
        else
        {
            GetComponent<Image>().color = new Color(1, 1, 1, 0);
        }

        m_ScrollRect = m_RectTransform.gameObject.GetComponent<ScrollRect>();
        if (m_ScrollRect == null)
        {
            m_ScrollRect = m_RectTransform.gameObject.AddComponent<ScrollRect>();
        }
        // The viewport is this rect, so the ScrollRect measures against the same width and height
        // that GetVisibleIndices and OnScroll use.
        m_ScrollRect.viewport = m_RectTransform;

        if (m_ScrollRect.content == null)
        {
            // A content object is created only when the ScrollRect has none; an assigned one is
            // reused and re-parented below.
            var contentGO = new GameObject("ContentBox");
            m_ContentBox = contentGO.AddComponent<RectTransform>();
            m_ScrollRect.content = m_ContentBox;
        }
        else
        {
            m_ContentBox = m_ScrollRect.content;
        }

        // Set content to be child of this object and set lower left corner to m_ContentBox' pivot and local anchor position
        m_ContentBox.SetParent(m_RectTransform);
        // Anchors and pivot go to the top-left corner, so stored positions grow right and down
        // from there while anchoredPosition uses negative y.
        SetupAnchorPoints(m_ContentBox);
        m_ContentBox.localPosition = Vector3.zero;
        m_ContentBox.anchoredPosition = Vector2.zero;
        m_ContentBox.localScale = new Vector3(1,1,1);
        m_ContentBox.localEulerAngles = Vector3.zero;

        EnableScrolling();

        // Set up the box size based on padding, just in case there is none
        if (m_Padding == null)
        {
            m_Padding = new RectOffset(0, 0, 0, 0);
        }
        // Starts the content box at padding size only, matching what
        // CalculatePositionsAndContentSize produces for an empty list.
        m_ContentBoxSize = new Vector2(m_Padding.horizontal, m_Padding.vertical);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ContentBoxSize.x);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ContentBoxSize.y);

        m_Initialized = true;
    }

    /// <summary>
    /// Anchors at the parent's top-left; the content box keeps a top-left pivot while item views
    /// use a centered pivot, which is why positioning code adds half the item size.
    /// </summary>
    private void SetupAnchorPoints(RectTransform rectTransform, bool centerPivot = false)
    {
        rectTransform.localPosition = Vector3.zero;
        rectTransform.localRotation = Quaternion.identity;

        rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
        rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
        rectTransform.pivot = centerPivot ? new Vector2(0.5f, 0.5f) : new Vector2(0.0f, 1.0f);

        rectTransform.localScale = Vector3.one;
    }

    private void DisableScrolling()
    {
        m_ScrollRect.vertical = false;
        m_ScrollRect.horizontal = false;
        // Zeroing velocity stops inertia from moving the content after scrolling is turned off.
        m_ScrollRect.velocity = Vector2.zero;
    }

    private void EnableScrolling()
    {
        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
                m_ScrollRect.vertical = true;
                m_ScrollRect.horizontal = false;
                break;

            case LayoutType.Horizontal:
                m_ScrollRect.vertical = false;
                m_ScrollRect.horizontal = true;
                break;

            case LayoutType.Grid:
                // Grid turns on one or both axes from m_ScrollDirection; Direction.Both enables
                // both.
                m_ScrollRect.vertical = m_ScrollDirection == Direction.Vertical || m_ScrollDirection == Direction.Both;
                m_ScrollRect.horizontal = m_ScrollDirection == Direction.Horizontal || m_ScrollDirection == Direction.Both;
                break;
        }
    }

    private void CleanUpAllListItems()
    {
        // The visible set is emptied first so that no index still refers to an entry whose view is
        // being released.
        m_VisibleIndices.Clear();
        for (var i = 0; i < m_Data.Count; ++i)
        {
            m_Data[i].CleanUp();
        }
    }

    /// <summary>
    /// Stored positions are top-left corners in content space, starting at the left and top
    /// padding; spacing is added after each item, so with top and bottom padding 10, spacing 5 and
    /// height 100, three items sit at y 10, 115 and 220 and the box height becomes 325 + 10 = 335.
    /// </summary>
    private void CalculatePositionsAndContentSize()
    {
        int adjustedCount = 0;
        var currentPosition = new Vector2(m_Padding.left, m_Padding.top);
        for (var i = 0; i < m_Data.Count; ++i)
        {
            // Entries rejected by the filter get a null position and do not advance the running
            // position or adjustedCount.
            if (m_FilterFunction == null || m_FilterFunction.Invoke(m_Data[i].externalData))
            {
                var itemSize = m_Data[i].sizeOverride == null ? m_ContentSize : m_Data[i].sizeOverride.Size;
                switch (m_LayoutType)
                {
                    case LayoutType.Vertical:
                        m_Data[i].position = currentPosition;
                        currentPosition.y += m_Spacing.y + itemSize.y;
                        break;
                    case LayoutType.Horizontal:
                        m_Data[i].position = currentPosition;
                        currentPosition.x += m_Spacing.x + itemSize.x;
                        break;
                    case LayoutType.Grid:
                        // Grid slots use adjustedCount, so hidden entries leave no holes, and
                        // every slot uses m_ContentSize rather than a size override.
                        m_Data[i].position = GetGridPosition(adjustedCount);
                        break;
                }

                ++adjustedCount;
            }
            else
            {
                m_Data[i].position = null;
            }
        }

        currentPosition.x += m_Padding.right;
        currentPosition.y += m_Padding.bottom;

        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
            case LayoutType.Horizontal:
                // Expand to whatever size has been accumulated
                m_ContentBoxSize = new Vector2(currentPosition.x, currentPosition.y);
                break;

            case LayoutType.Grid:
                // Compute how many rows will be drawn
                var numberOfItemsPlaced = Mathf.Min(adjustedCount, m_Columns);
                var numberOfRowsDrawn = adjustedCount == 0 ? 0 : (adjustedCount - 1) / m_Columns + 1;
                var width = m_Padding.horizontal + m_ContentSize.x * numberOfItemsPlaced + m_Spacing.x * Mathf.Max(0, numberOfItemsPlaced - 1);
                var height = m_Padding.vertical + m_ContentSize.y * numberOfRowsDrawn + m_Spacing.y * Mathf.Max(0, numberOfRowsDrawn - 1);
                m_ContentBoxSize = new Vector2(width, height);
                break;
        }

        // Size the rect accordingly, set the positions of all data
        if (m_ContentBox)
        {
            m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ContentBoxSize.y);
            m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ContentBoxSize.x);
        }
    }

    /// <summary>
    /// Index 7 with 3 columns gives column 1 and row 2, so x is left padding plus one item width
    /// and one spacing.
    /// </summary>
    private Vector2 GetGridPosition(int index)
    {
        var column = index % m_Columns;
        var row = index / m_Columns;

        var x = m_Padding.left + m_ContentSize.x * column + m_Spacing.x * column;
        var y = m_Padding.top + m_ContentSize.y * row + m_Spacing.y * row;

        return new Vector2(x, y);
    }

    /// <summary>
    /// Refreshes the visible set and then lets DoScroll bind missing views and raise onScroll.
    /// </summary>
    private void UpdateVisible()
    {
        UpdateAndClearIndices();
        DoScroll();
    }

    /// <summary>
    /// Newly visible entries get a view; already bound ones are moved and resized, since a relayout
    /// may have changed their position.
    /// </summary>
    private void UpdateVisiblePositions()
    {
        foreach (var index in m_VisibleIndices)
        {
            var datum = m_Data[index];
            if (datum.listItem == null)
            {
                SetupInternalDataSource(datum);
            }
            else
            {
                UpdateInternalDataSourcePosition(datum);
            }
        }
    }

    /// <summary>
    /// Also binds a view to any visible entry that lacks one; the viewport center is in the same
    /// top-left, y-down content space as stored positions.
    /// </summary>
    private void DoScroll()
    {
        DataSourceInternal closest = null;
        var viewportCenter = new Rect(m_ContentOffset.x, m_ContentOffset.y, m_RectTransform.rect.width, m_RectTransform.rect.height).center;
        foreach (var i in m_VisibleIndices)
        {
            var current = m_Data[i];
            if (current.listItem == null)
            {
                SetupInternalDataSource(current);
            }

            // A later entry replaces the current closest only when strictly nearer, so on a tie
            // the entry reached first in the set's order wins.
            if (closest != null && (current.position - viewportCenter)?.sqrMagnitude >= (closest.position - viewportCenter)?.sqrMagnitude)
            {
                continue;
            }

            closest = current;
        }

        if (closest != null && onScroll != null)
        {
            onScroll.Invoke(closest.externalData);
        }
    }

    /// <summary>
    /// Precondition: the type returned by ListItemType() must have a public Setup method accepting
    /// the data's runtime type, and a prefab must be registered for that data type; the view and
    /// entry are linked both ways before Setup runs.
    /// </summary>
    private void SetupInternalDataSource(DataSourceInternal datum)
    {
        // Grab a list item from the list
        var dataType = datum.externalData.GetType();
        datum.listItem = GetAvailableListItem(dataType, datum.externalData.ListItemType());
        datum.listItem.dataSource = datum;

        // Look up the Setup method on the list item type
        var setupMethod = datum.externalData.ListItemType().GetMethod("Setup", new[] { datum.externalData.GetType() });

        // Setup the item appropriately
        setupMethod.Invoke(datum.listItem.externalListItem, new object[] { datum.externalData });
        UpdateInternalDataSourcePosition(datum);
        // Activates the view so that an inactive prefab instance or a reused view appears.
        if (!datum.listItem.rectTransform.gameObject.activeSelf)
        {
            datum.listItem.rectTransform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Converts a top-left, y-down position into the centered pivot's anchoredPosition: position
    /// (10, 115) with size (300, 100) gives (160, -165); entries with no position are left as they
    /// are.
    /// </summary>
    private void UpdateInternalDataSourcePosition(DataSourceInternal datum)
    {
        if (datum.position != null)
        {
            var size = (datum.sizeOverride == null ? m_ContentSize : datum.sizeOverride.Size);
            datum.listItem.rectTransform.anchoredPosition = new Vector2(datum.position.Value.x + size.x * 0.5f, -(datum.position.Value.y + size.y * 0.5f));
            datum.listItem.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            datum.listItem.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
    }

    /// <summary>
    /// Entries visible before but not now are released; the bounds check is there because the list
    /// may have shrunk since the previous visible set was built.
    /// </summary>
    private void UpdateAndClearIndices()
    {
        // Only keep the indices that were there last frame, so we can clean out the ones that went away
        var lastVisibleIndices = new HashSet<int>(m_VisibleIndices);
        m_VisibleIndices = new HashSet<int>(GetVisibleIndices());

        foreach (var index in lastVisibleIndices)
        {
            if (!m_VisibleIndices.Contains(index))
            {
                if (index >= 0 && index < m_Data.Count)
                {
                    m_Data[index].CleanUp();
                }
            }
        }
    }

    /// <summary>
    /// The pool is keyed by data type, and a view is free when its dataSource is null; when none is
    /// free a new one is instantiated and added, and only Clear empties the pool.
    /// </summary>
    private ListItemInternal GetAvailableListItem(Type type, Type listItemType)
    {
        List<ListItemInternal> listItems = null;
        if (!m_ScrollBoxItems.TryGetValue(type, out listItems))
        {
            listItems = new List<ListItemInternal>();
            m_ScrollBoxItems.Add(type, listItems);
        }

        ListItemInternal returnItem = null;
        for (var i = 0; i < listItems.Count; ++i)
        {
            if (listItems[i].dataSource == null)
            {
                returnItem = listItems[i];
                break;
            }
        }

        if (returnItem == null)
        {
            returnItem = CreateListItem(type, listItemType);
            listItems.Add(returnItem);
        }

        return returnItem;
    }

    private ListItemInternal CreateListItem(Type type, Type listItemType)
    {
        var returnVal = new ListItemInternal();
        // Throws KeyNotFoundException if no prefab was ever registered for this data type.
        var item = Instantiate(m_Prefabs[type]);
        returnVal.rectTransform = item.GetComponent<RectTransform>();
        returnVal.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ContentSize.x);
        returnVal.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ContentSize.y);
        returnVal.rectTransform.SetParent(m_ContentBox.transform);
        SetupAnchorPoints(returnVal.rectTransform, true);
        // The list-item component must sit on the prefab's root object, since only that object is
        // searched.
        returnVal.externalListItem = item.GetComponent(listItemType);

        return returnVal;
    }

    /// <summary>
    /// Yields lazily; callers copy the result into a HashSet, so it is read once per refresh.
    /// </summary>
    private IEnumerable<int> GetVisibleIndices()
    {
        if (m_Data == null)
        {
            yield break;
        }

        // The viewport rect is expressed in the same y-down content space as stored positions, so
        // both can be compared directly; an offset of (0, 450) with a 400-pixel-high viewport
        // covers content y 450 to 850.
        var viewport = new Rect(m_ContentOffset.x, m_ContentOffset.y, m_RectTransform.rect.width, m_RectTransform.rect.height);

        for (var i = 0; i < m_Data.Count; ++i)
        {
            if (m_Data[i].position == null)
            {
                continue;
            }

            var size = m_Data[i].sizeOverride == null ? m_ContentSize : m_Data[i].sizeOverride.Size;
            var itemRect = new Rect(m_Data[i].position.Value, size);

            if (RectsIntersect(viewport, itemRect))
            {
                yield return i;
            }
        }
    }

    /// <summary>
    /// Counts entries passing the filter, returning the full count without a filter and 0 for a
    /// null list.
    /// </summary>
    private int GetFilteredCount()
    {
        if (m_Data == null)
        {
            return 0;
        }

        if (m_FilterFunction == null)
        {
            return m_Data.Count;
        }

        var count = 0;
        for (var i = 0; i < m_Data.Count; ++i)
        {
            if (m_FilterFunction.Invoke(m_Data[i].externalData))
            {
                ++count;
            }
        }

        return count;
    }

    private bool RectsIntersect(Rect r1, Rect r2)
    {
        // Comparisons are strict, so rectangles that only share an edge count as overlapping:
        // r1.xMax = 100 and r2.xMin = 100 intersect.
        return !(r2.xMin > r1.xMax || r2.xMax < r1.xMin || r2.yMin > r1.yMax || r2.yMax < r1.yMin);
    }

    /// <summary>
    /// Animates a sort by recording old positions, sorting and laying out again, then sliding every
    /// view visible before or after the sort from its old to its new position before releasing
    /// those that ended off screen.
    /// </summary>
    private IEnumerator AnimatedSortCoroutine(Comparison<ScrollBox2DataSource> comparison, Action onComplete)
    {
        m_Sorting = true;
        DisableScrolling();

        // Only entries with a position are recorded; filtered-out entries have none.
        var startPositions = new Dictionary<DataSourceInternal, Vector2>(m_Data.Count);
        for (var i = 0; i < m_Data.Count; ++i)
        {
            if (m_Data[i].position != null)
            {
                startPositions[m_Data[i]] = m_Data[i].position.Value;
            }
        }

        var movingItems = new HashSet<DataSourceInternal>();
        foreach (var index in m_VisibleIndices)
        {
            movingItems.Add(m_Data[index]);
        }

        m_Data.Sort((x,y)=>comparison.Invoke(x.externalData, y.externalData));
        CalculatePositionsAndContentSize();
        // The visible set is replaced without releasing entries that dropped out, because their
        // views must still slide away before being released.
        m_VisibleIndices = new HashSet<int>(GetVisibleIndices());
        foreach (var index in m_VisibleIndices)
        {
            movingItems.Add(m_Data[index]);
        }

        // Entries that became visible only after the sort get a view here, so every moving item
        // has one during the loop.
        foreach (var item in movingItems)
        {
            if (item.listItem == null)
            {
                SetupInternalDataSource(item);
            }
        }

        // The rate is in lerp units per second: m_AnimatedSortTime 0.5 gives 2, so the loop ends
        // after about half a second, and a zero or negative time gives 1000, which ends it within
        // a frame or two.
        var delta = m_AnimatedSortTime > 0 ? 1 / m_AnimatedSortTime : 1000;
        var lerp = 0f;

        // Translate all moving items to new position gradually
        while (lerp < 1)
        {
            lerp += delta * Time.deltaTime;
            // The curve shapes easing between the start and end positions.
            var eval = m_AnimatedSortCurve.Evaluate(lerp);

            foreach (var item in movingItems)
            {
                var startPos = startPositions[item];
                var endPos = item.position.Value;
                var currPos = Vector2.Lerp(startPos, endPos, eval);
                var size = (item.sizeOverride == null ? m_ContentSize : item.sizeOverride.Size);
                // Same conversion as UpdateInternalDataSourcePosition, but only the position is
                // animated; sizes stay as they were.
                item.listItem.rectTransform.anchoredPosition = new Vector2(currPos.x + size.x * 0.5f, -(currPos.y + size.y * 0.5f));
            }
            
            yield return null;
        }

        foreach (var item in movingItems)
        {
            // Items whose new index is outside the visible set are released now that their
            // movement is done.
            var indexOfItemInDataSource = m_Data.IndexOf(item);
            if (!m_VisibleIndices.Contains(indexOfItemInDataSource))
            {
                item.CleanUp();
            }
        }

        // The flag is cleared and scrolling restored before onComplete runs, so the callback can
        // call sorting or mutating methods again.
        m_Sorting = false;
        EnableScrolling();

        if (onComplete != null)
        {
            onComplete.Invoke();
        }
    }

    private void OnScroll(Vector2 position)
    {
        if (m_Sorting)
        {
            return;
        }

        var width = m_RectTransform.rect.size.x;
        var height = m_RectTransform.rect.size.y;

        // Scales normalized positions by the scrollable range; position.x 0 is the left edge, so
        // offsetX grows with it.
        var offsetX = (m_ContentBoxSize.x - width) * position.x;
        // Vertical normalized 1 means the top, while offsets grow downward, hence 1 - y; content
        // 1000, viewport 400 and y = 0.25 give offsetY = 600 * 0.75 = 450.
        var offsetY = (m_ContentBoxSize.y - height) * (1.0f - position.y);

        m_ContentOffset = new Vector2(offsetX, offsetY);
        UpdateVisible();
    }
}
