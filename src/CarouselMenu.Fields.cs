/*
 * The element rects, scale exponent and touch position come from the inspector, and the scale and
 * spacing limits are public. The scroll logic also keeps drag state, the current velocity, a
 * history of recent velocities and coasting values between indices. The static readonly tuning
 * values are shared by every carousel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of CarouselMenu that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class CarouselMenu
{
	private static readonly int AVERAGE_VELOCITY_FRAME_COUNT;

	private static readonly float DECELERATION_COEFFICIENT;

	private static readonly float DRAG_TO_VELOCITY_COEFFICIENT;

	private static readonly float MAX_NORMALIZED_COASTING_SPEED;

	private static readonly float MAX_SCROLL_DURATION;

	private static readonly float MIN_DECELERATION;

	private static readonly float MIN_NORMALIZED_COASTING_SPEED;

	private static readonly float SCROLLING_SPEED;

	private static readonly float STICKY_INDEX_DISTANCE;

	private float m_CoastFromIndex;

	/// <summary>
	/// Coasting starts from a fractional index (m_CoastFromIndex, a float) and ends on a whole one
	/// (m_CoastToIndex, an int).
	/// </summary>
	private int m_CoastToIndex;

	private bool m_Coasting;

	private float m_CoastingDuration;

	private float m_CoastingTimer;

	private float m_DeltaIndex;

	private bool m_InDrag;

	/// <summary>
	/// This and m_ScrollCompleteAction are int callbacks that start null until assigned.
	/// </summary>
	private UnityEngine.Events.UnityAction<int> m_IndexUpdateAction;

	private bool m_Locked;

	public float m_MaxScale;

	[SerializeField]
	private RectTransform[] m_MenuElements;

	public float m_MinScale;

	[SerializeField]
	private float m_ScaleExponent;

	private UnityEngine.Events.UnityAction<int> m_ScrollCompleteAction;

	public float m_Spacing;

	public float m_SpacingAdjustment;

	private bool m_Stopped = true;

	[SerializeField]
	private Vector3 m_TouchPosition;

	private CarouselMenu.Velocity m_Velocity = new Velocity(0);

	private List<Velocity> m_VelocityHistory = new List<Velocity>();

	private int m_WholeIndex;

	private partial class Velocity
	{
		public float m_Speed;

		public float m_Direction;
	}
}
