using UnityEngine;
using UnityEngine.UI;

// ProgressBarBehaviour's fields (the methods are in ProgressBarBehaviour.cs).
public partial class ProgressBarBehaviour
{
    // The bar's full and empty images, and the optional percentage text.
    [SerializeField]
    private GameObject mFullImage;
    [SerializeField]
    private GameObject mEmptyImage;
    [SerializeField]
    private GameObject mProgressText;
    [SerializeField]
    private bool mSetAsFirstSibling;
    // Tints the fill from red (empty) to green (full) while it drains.
    [SerializeField]
    private bool m_AllowColorChange;

    // The fill is kept between 0 and mMaximumFill (SetCurrentFill takes 0-1).
    [SerializeField]
    private float mMaximumFill = 1f;
    // The share of the bar's width it moves in one frame.
    [SerializeField]
    private float mChangeRate = 0.02f;

    private float mCurrentFill;
    private float currentFillTarget;
    // Shares of the bar still to fill or drain; -1 for none.
    private float mPercentFilled = -1f;
    private float mPercentDrained = -1f;

    private RectTransform barTransform;
    private RectTransform fillTransform;
    private RectTransform emptyTransform;
    private Image fillImage;
}
