/*
 * Each kind of element is kept in its own array with an m_Timing. SequenceAction lets one list,
 * m_CurrentSequence, hold entries of every kind as an int index, an Action<int>, a time and a
 * guarantee flag. m_Playing, m_Timer and m_Duration describe the run in progress.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

// The sequence's elements by kind (zoops, spine animations, spawned effects, fades, cross-fades and
// events), each with its time after Play, and the state of the running sequence.
public partial class UIAnimationSequence
{
	public partial class ScaleAnimationSequenceElement
	{
		public float m_Timing;
		public bool m_ActiveAfterZoop;
		public float m_Duration;
		public AnimationCurve m_AnimationCurve;
	}

	public partial class SpawnFXSequenceElement
	{
		public float m_Timing;
		public GameObject m_Prefab;
		public Transform m_Anchor;
	}

	public partial class SpineSequenceElement
	{
		public partial class AddedAnimationInfo
		{
			public string m_AnimationName;
			public bool m_Loop;
			public float m_TimingOffest;
		}

		public float m_Timing;
		/// <summary>
		/// SkeletonGraphic is Spine's UI-canvas renderer and SkeletonAnimation is its mesh
		/// renderer, so either a UI skeleton or a world skeleton can be driven.
		/// </summary>
		public SkeletonGraphic m_Target;
		public SkeletonAnimation m_AltTarget;
		public string m_InitialSkinName;
		public string m_InitialAnimationName;
		public AddedAnimationInfo[] m_AddedAnimations;
	}

	public partial class FadeSequenceElement
	{
		public float m_Timing;
		public UITintable m_Target;
		public float m_Duration;
		/// <summary>
		/// A fade takes a single float target, whereas the cross-fade below takes a full Color.
		/// </summary>
		public float m_FadeTo;
	}

	public partial class CrossFadeSequenceElement
	{
		public float m_Timing;
		public UITintable m_Target;
		public float m_Duration;
		public Color m_CrossFadeTo;
	}

	public partial class ZoopSequenceElement
	{
		public float m_Timing;
		public ZoopAnimation m_Target;
		public bool m_ActiveAfterZoop;
		public float m_ZoopDuration;
		public float m_ZoopScale;
		public AnimationCurve m_AnimationCurve;
	}

	public partial class EventSequenceElement
	{
		public float m_Timing;
		/// <summary>
		/// Among the element kinds only this one carries m_Guarenteed, which SequenceAction also
		/// carries.
		/// </summary>
		public bool m_Guarenteed;
		public UnityEvent m_Event;
	}

	private partial class SequenceAction
	{
		public Action<int> m_Action;
		public int m_Index;
		public float m_Timing;
		public bool m_Guarenteed;
	}

	public bool m_PlayOnEnable;
	/// <summary>
	/// The arrays start empty rather than null, so loops over them run zero times without null
	/// checks.
	/// </summary>
	public ZoopSequenceElement[] m_ZoopSequence = new ZoopSequenceElement[0];
	public SpineSequenceElement[] m_SpineSequence = new SpineSequenceElement[0];
	public SpawnFXSequenceElement[] m_SpawnFXSequence = new SpawnFXSequenceElement[0];
	public FadeSequenceElement[] m_FadeSequence = new FadeSequenceElement[0];
	public CrossFadeSequenceElement[] m_CrossFadeSequence = new CrossFadeSequenceElement[0];
	public EventSequenceElement[] m_EventSequence = new EventSequenceElement[0];

	private bool m_Playing;
	private float m_Timer;
	private float m_Duration;
	private List<SequenceAction> m_CurrentSequence = new List<SequenceAction>();
}
