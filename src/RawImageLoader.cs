using Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a sprite loaded by name from the asset bundles on a RawImage (the sprite's texture and
/// its rect within it).
/// </summary>
public class RawImageLoader : MonoBehaviour
{
	[SerializeField]
	private RawImage m_RawImage;

	private string m_CurrentSprite;

	public void SetSprite(string spriteName, bool setNativeSize = false)
	{
		if (m_RawImage == null)
		{
			m_RawImage = GetComponent<RawImage>();
		}
		m_CurrentSprite = spriteName;
		if (Str.IsEmpty(spriteName))
		{
			m_RawImage.texture = null;
			return;
		}

		Sprite sprite = DMBundleUtil.LoadAsset<Sprite>(spriteName);
		if (sprite == null)
		{
			Debug.LogError(Str.Build(DebugUtil.GetScenePath(gameObject), ".RawImageLoader.SetSprite: Failed loading ", spriteName), this);
			return;
		}

		Texture2D texture = sprite.texture;
		Rect rect = sprite.textureRect;
		m_RawImage.texture = texture;
		m_RawImage.uvRect = new Rect(rect.x / texture.width, rect.y / texture.height, rect.width / texture.width, rect.height / texture.height);
		if (setNativeSize)
		{
			m_RawImage.SetNativeSize();
		}
	}

	public void UnloadSprite()
	{
		m_CurrentSprite = null;
		if (m_RawImage != null)
		{
			m_RawImage.texture = null;
		}
	}
}
