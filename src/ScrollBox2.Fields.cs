/*
 * Pairs inspector settings (layout, scroll direction, cell size, spacing, padding, columns,
 * masking and animation timings) with private runtime caches. The readonly collections keep one
 * reference for the object's whole life while their contents change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The serialized settings and the runtime state of ScrollBox2 (its methods are in ScrollBox2.cs).
public partial class ScrollBox2
{
    /// <summary>
    /// Unity saves enum fields by their integer values, so these explicit numbers must stay
    /// unchanged for existing scenes to load the same direction.
    /// </summary>
    public enum Direction
    {
        Vertical = 0,
        Horizontal = 1,
        Both = 2
    }

    [SerializeField]
    private LayoutType m_LayoutType = LayoutType.Vertical;
    [SerializeField]
    private Direction m_ScrollDirection = Direction.Vertical;
    [SerializeField]
    private Vector2 m_ContentSize = new Vector2(100, 100);
    [SerializeField]
    private Vector2 m_Spacing = Vector2.zero;
    [SerializeField]
    private RectOffset m_Padding;
    [SerializeField]
    private int m_Columns = 1;
    [SerializeField]
    private bool m_UseMask = true;
    [SerializeField]
    private float m_SlamDownAnimationDuration = 0.25f;
    [SerializeField]
    private float m_DurationToFillPerElement = 0.05f;
    [SerializeField]
    private float m_AnimationSpreadCurve = 1f;
    [SerializeField]
    private float m_AnimatedSortTime = 0.5f;
    /// <summary>
    /// The default is an ease-in-out curve that runs from 0 to 1 over a normalized time of 0 to 1.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_AnimatedSortCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    private bool m_Initialized;
    private bool m_Sorting;
    private RectTransform m_RectTransform;
    private RectTransform m_ContentBox;
    private ScrollRect m_ScrollRect;
    private Mask m_Mask;
    private Rect m_LastViewportSize;
    private Vector2 m_ContentBoxSize;
    private Vector2 m_ContentOffset;
    private int m_LastCountAdded;
    private Func<ScrollBox2DataSource, bool> m_FilterFunction;
    private readonly List<DataSourceInternal> m_Data = new List<DataSourceInternal>();
    /// <summary>
    /// Both dictionaries are keyed by Type, giving one prefab and one item list per type.
    /// </summary>
    private readonly Dictionary<Type, GameObject> m_Prefabs = new Dictionary<Type, GameObject>();
    private readonly Dictionary<Type, List<ListItemInternal>> m_ScrollBoxItems = new Dictionary<Type, List<ListItemInternal>>();
    private HashSet<int> m_VisibleIndices = new HashSet<int>();
}
