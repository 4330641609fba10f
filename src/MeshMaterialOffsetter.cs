/*
 * Sets a texture offset on one material of a renderer for a map: the first state whose map ID
 * matches wins. No match, no renderer or an out-of-range material index changes nothing.
 */
using System;
using UnityEngine;

public partial class MeshMaterialOffsetter : MonoBehaviour
{
	public void SetOffset(int mapID)
	{
		if( m_MeshRenderer == null || m_MaterialIndex >= m_MeshRenderer.materials.Length ) { return; }
		
		OffsetState state = null;
		for(int i = 0; i < m_States.Length; ++i) {
			if( m_States[i].m_MapID == mapID ) {
				state = m_States[i];
				break;
			}
		}
		
		if( state == null ) { return; }
		
		m_MeshRenderer.materials[m_MaterialIndex].SetTextureOffset(state.m_OffsetName, state.m_Offset);
	}

	[Serializable]
	public partial class OffsetState {
		
		public OffsetState() {
			m_MapID = -1;
			m_OffsetName = "_MainTex";
			m_Offset = Vector2.zero;
		}
	};
}
