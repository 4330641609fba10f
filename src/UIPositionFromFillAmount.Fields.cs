using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of UIPositionFromFillAmount that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class UIPositionFromFillAmount
{
	[SerializeField]
	private RectTransform m_RectTransform;

	[SerializeField]
	private UISegmentedFillBar m_SegmentedTarget;

	public Image m_Target;
}
