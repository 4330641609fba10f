using UnityEngine;

// The fields of PostEffectBehaviour: the material the camera image is drawn through.
public partial class PostEffectBehaviour
{
	[SerializeField]
	private Material m_Material;
}
