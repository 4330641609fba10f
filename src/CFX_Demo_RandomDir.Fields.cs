using UnityEngine;

// The range of each Euler angle.
public partial class CFX_Demo_RandomDir
{
	public Vector3 min;
	public Vector3 max;
}
