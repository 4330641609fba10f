using UnityEngine;

// The object's starting point and the mirror image made beside it.
public partial class LocalMirror
{
	private Transform m_Origin;
	private Transform m_Mirror;
}
