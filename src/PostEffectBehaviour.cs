/*
 * Copies each rendered camera image to the output through m_Material, applying it as a full-screen
 * effect.
 */
using UnityEngine;

public partial class PostEffectBehaviour : MonoBehaviour
{
	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		Graphics.Blit(src, dest, this.m_Material);
	}
}
