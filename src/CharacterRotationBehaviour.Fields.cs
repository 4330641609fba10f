using System.Collections.Generic;
using UnityEngine;

// The summoning carousel's characters turning on their curves (set in the scene: the period, the
// position, scale and blend curves, the spins before the reveal and the reveal's length), and the
// state of the spin and of the revealed character.
public partial class CharacterRotationBehaviour
{
	[SerializeField]
	private float m_Period;
	[SerializeField]
	private AnimationCurve m_XCurve;
	[SerializeField]
	private AnimationCurve m_YCurve;
	[SerializeField]
	private AnimationCurve m_ZCurve;
	[SerializeField]
	private float m_XCurveScale;
	[SerializeField]
	private float m_YCurveScale;
	[SerializeField]
	private float m_ZCurveScale;
	[SerializeField]
	private float m_MaxScale;
	[SerializeField]
	private AnimationCurve m_ObjectScale;
	[SerializeField]
	private AnimationCurve m_BlendInCurve;
	[SerializeField]
	private float m_SpinsUntilReveal;
	[SerializeField]
	private float m_RevealTime;
	[SerializeField]
	private Material m_Material;
	[SerializeField]
	private float m_StartTimer;

	private Transform[] mObjects;
	private Transform mRevealObject;
	private List<Material> mRevealMaterials = new List<Material>();
	private float mTimer;
	private float mRevealTimer;
}
