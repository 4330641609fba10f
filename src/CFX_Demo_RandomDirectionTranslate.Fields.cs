using UnityEngine;

// The base direction, the axes the random part keeps, the speed, and whether gravity pulls too.
public partial class CFX_Demo_RandomDirectionTranslate
{
	public float speed;
	public Vector3 baseDir;
	public Vector3 axis;
	public bool gravity;

	private Vector3 dir;
}
