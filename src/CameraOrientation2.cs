using System;
using UnityEngine;

/// <summary>
/// Where the battle camera sits for a map: its offset from the heroes' rail position, the offset
/// of the point it looks at, and its field of view (below zero: keep the current one).
/// </summary>
[Serializable]
public class CameraOrientation2
{
	public string m_Name = string.Empty;
	public Vector3 m_CameraPositionOffset = Vector3.zero;
	public Vector3 m_CameraLookPointOffset = Vector3.zero;
	public float m_FieldOfView = -1f;

	public string name
	{
		get { return m_Name; }
	}
}
