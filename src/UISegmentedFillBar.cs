/*
 * Drives a fill bar split into segments, each with its own Image. Size weights set each segment's
 * share of m_Width, and fill weights set its share of the overall 0–1 m_FillAmount, which is
 * spread across the segment images in order. SumWeights must run before resizing or filling, since
 * both read its totals. FillSegments skips work unless the amount changed or the call is forced.
 * FillOverTime animates a value in fill-weight units over one second of scaled time, paused while
 * the object is zooping.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

[ExecuteInEditMode]
public partial class UISegmentedFillBar : MonoBehaviour 
{
	[System.Serializable]
	public partial class Segment 
	{
		public Segment() 
		{
			m_SizeWeight = 1f;
			m_FillWeight = 1f;
		}
	}

	public int GetSegmentCount()
	{
		return m_Segments.Length;
	}

	public void SetSegmentFillWeight(int segmentIndex, float fillWeight)
	{
		if (segmentIndex < 0 || segmentIndex >= m_Segments.Length)
			return;
		m_Segments[segmentIndex].m_FillWeight = fillWeight;
		SumWeights();
		FillSegments(true);
	}

	public void SetSegmentSizeWeight(int segmentIndex, float sizeWeight)
	{
		if (segmentIndex < 0 || segmentIndex >= m_Segments.Length)
			return;
		m_Segments[segmentIndex].m_SizeWeight = sizeWeight;
		SumWeights();
		ResizeSegments();
	}

	public float GetSummedFillWeight()
	{
		return m_SummedFillWeight;
	}

	/// <summary>
	/// The active segment is computed lazily when none has been found yet.
	/// </summary>
	public Segment GetActiveSegment()
	{
		if (m_ActiveSegment == null)
		{
			SumWeights();
			FillSegments(false);
		}
		return m_ActiveSegment;
	}

	private void SumWeights()
	{
		m_SummedSizeWeight = 0f;
		m_SummedFillWeight = 0f;
		for (int i = 0; i < m_Segments.Length; ++i)
		{
			m_SummedSizeWeight += m_Segments[i].m_SizeWeight;
			m_SummedFillWeight += m_Segments[i].m_FillWeight;
		}
	}

	private void ResizeSegments()
	{
		// A zero total would divide by zero, so sizes are left alone.
		if (Util.Approximately(m_SummedSizeWeight, 0f))
			return;
		
		for (int i = 0; i < m_Segments.Length; ++i)
		{
			if (m_Segments[i].m_SegmentTransform == null)
				continue;

			float scale = m_Segments[i].m_SizeWeight / m_SummedSizeWeight;
			float size = m_Width * scale;
			m_Segments[i].m_SegmentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);		
		}
	}

	private void FillSegments(bool forced)
	{
		if (Util.Approximately(m_SummedFillWeight, 0f))
			return;
		
		m_FillAmount = Mathf.Clamp01(m_FillAmount);
		
		if (!forced && Util.Approximately(m_CurrentFillAmount, m_FillAmount))
			return;

		m_CurrentFillAmount = m_FillAmount;
		m_ActiveSegment = null;

		float summedScale = 0f;
		for (int i = 0; i < m_Segments.Length; ++i)
		{
			if (m_Segments[i].m_FillImage == null || Util.Approximately(m_Segments[i].m_FillWeight, 0f))
				continue;

			// The last segment whose range starts at or below the fill amount becomes active. With
			// weights 1,1 and fill 0.5, the second segment is active at zero fill.
			if (m_FillAmount >= summedScale - Util.EPSILON)
			{
				m_ActiveSegment = m_Segments[i];
			}
			float scale = m_Segments[i].m_FillWeight / m_SummedFillWeight;
			
			// Each image gets the part of the overall amount inside its own range. With weights
			// 1,1, an amount of 0.75 fills the first segment fully and the second to 0.5.
			float fillAmount = Mathf.Clamp01((m_FillAmount - summedScale) / scale);
			m_Segments[i].m_FillImage.fillAmount = fillAmount;
			summedScale = summedScale + scale;
		}
	}

	public void FillOverTime(int start, int end, int max)
	{
		m_UsingCoroutine = true;
		m_Timer = 0f;
		m_StartingValue = m_CurrentValue = start;
		m_EndingValue = end;
		m_MaxValue = max;
	}

	private void OnEnable()
	{
		SumWeights();
		ResizeSegments();
		FillSegments(true);
	}

	private void Update()
	{
		if (m_UsingCoroutine && !ZoopAnimation.CheckForZoop(gameObject) && m_Timer < 1f)
		{
			m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
			float intermediary = m_EndingValue - m_StartingValue;
			m_CurrentValue = m_StartingValue + (intermediary * m_Timer);
			if (m_Timer >= 1f)
			{
				m_CurrentValue = m_EndingValue;
				m_UsingCoroutine = false;
			}
			
			// The value is in fill-weight units, so a value equal to the summed fill weight fills
			// the whole bar.
			m_FillAmount = m_CurrentValue / GetSummedFillWeight();
		}
		
		// In edit mode, weights and sizes are refreshed every frame so inspector edits show at
		// once.
		if (!Application.isPlaying)
		{
			SumWeights();
			ResizeSegments();
		}

		FillSegments(false);

	}

	private float ConvertValue(float value, float oldMin, float oldMax, float newMin, float newMax)
	{
		return (( value - oldMin) / (oldMax - oldMin)) * (newMax - newMin) + newMin;
	}
}
