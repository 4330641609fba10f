/*
 * Fills a news panel from a ServerObjects.News record. Initialize sets the title, body, background
 * and optional foreground art, toggles the info button, marks the item read, then hands off to the
 * subclass's OnInitialize. Bundled items load art through the sprite-path setters, and other items
 * fetch a Sprite from NewsManager via LoadSprite. The info button is wired once in Awake, and its
 * handler reads m_Content, so it relies on Initialize having run.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract partial class NewsMenuContent : MonoBehaviour
{
	protected ServerObjects.News m_Content;

	/// <summary>
	/// Leaves the image's current sprite in place when the path is empty or NewsManager returns no
	/// sprite.
	/// </summary>
	protected void LoadSprite(Image image, string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			Sprite sprite = Singleton<NewsManager>.Instance.GetSprite(path);
			if (sprite != null)
			{
				image.sprite = sprite;
			}
		}
	}

	private void Awake()
	{
		if (m_InfoButton != null)
		{
			m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
		}
	}

	public void Initialize(ServerObjects.News content)
	{
		if (content != null)
		{
			m_Content = content;
			base.gameObject.SetActive(true);
			m_TitleText.text = m_Content.title;
			m_BodyText.text = m_Content.mainText;
			if (m_Content.bundled)
			{
				m_Background.SetSizeRestrictedSprite(m_Content.mainImage, false);
			}
			else
			{
				LoadSprite(m_Background.myImg, m_Content.mainImage);
			}
			if (!string.IsNullOrEmpty(m_Content.shopPackItemMain))
			{
				if (m_Content.bundled)
				{
					m_Foreground.SetSprite(m_Content.shopPackItemMain, false);
				}
				else
				{
					LoadSprite(m_Foreground.myImg, m_Content.shopPackItemMain);
				}
				m_Foreground.gameObject.SetActive(true);
			}
			else
			{
				m_Foreground.gameObject.SetActive(false);
			}
			if (m_Content.moreInfoText == null)
			{
				m_InfoButton.gameObject.SetActive(true);
			}
			else
			{
				m_InfoButton.gameObject.SetActive(false);
			}
			if (!m_Content.isRead)
			{
				NewsManager.MarkNewsRead(m_Content.id);
			}
			// Runs last, so subclasses see m_Content stored and the shared fields already filled.
			OnInitialize(m_Content);
		}
	}

	protected virtual void OnInfoButtonClicked()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		GSTooltip data = new GSTooltip
		{
			localizedHeaderText = m_Content.title,
			localizedInfoText = m_Content.moreInfoText
		};
		Tooltip.Get().OpenTooltip(data);
	}

	protected abstract void OnInitialize(ServerObjects.News content);
}
