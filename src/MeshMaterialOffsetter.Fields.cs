using UnityEngine;

// The renderer and material whose texture offset is set, and the offset for each map.
public partial class MeshMaterialOffsetter
{
	[SerializeField]
	private MeshRenderer m_MeshRenderer;
	[SerializeField]
	private int m_MaterialIndex;
	[SerializeField]
	private OffsetState[] m_States;

	public partial class OffsetState
	{
		public int m_MapID;
		public string m_OffsetName;
		public Vector2 m_Offset;
	}
}
