using UnityEngine;

// The two world positions the object slides between.
public partial class UISlideToggle
{
	public Vector3 m_Pos1;
	public Vector3 m_Pos2;
}
