using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of ScaleBounce that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class ScaleBounce
{
	public Transform[] m_TargetTransforms;

	[SerializeField]
	private float scaleSize;

	[SerializeField]
	private float speed;

	private float timer;
}
