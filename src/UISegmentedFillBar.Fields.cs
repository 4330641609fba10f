using UnityEngine;
using UnityEngine.UI;

// The fields of UISegmentedFillBar that its own code and its callers use: the segments and the
// fill that the prefab sets, and the state of the fill animation.
public partial class UISegmentedFillBar
{
	public partial class Segment
	{
		public RectTransform m_SegmentTransform;

		public Image m_FillImage;

		// The segment's share of the bar's width.
		public float m_SizeWeight;

		// The segment's share of the fill.
		public float m_FillWeight;
	}

	[SerializeField]
	private Segment[] m_Segments = new Segment[0];

	// The bar's width, shared out among the segments by their size weights.
	[SerializeField]
	private float m_Width;

	[Range(0f, 1f)]
	public float m_FillAmount;

	private float m_CurrentFillAmount;

	private Segment m_ActiveSegment;

	private float m_SummedSizeWeight;

	private float m_SummedFillWeight;

	private bool m_UsingCoroutine;

	private float m_Timer;

	private float m_StartingValue;

	private float m_CurrentValue;

	private float m_EndingValue;

	private int m_MaxValue;
}
