/*
 * Fills a social-links panel. Initialize sets the background, then looks up GSSocialLinks by the
 * news id and, when found, fills the header and up to three link buttons. GetLinks always yields
 * three entries, one per numbered link field, with empty strings for missing links. OnInitialize
 * clears each button's listeners and attaches an OpenLink handler only for a non-empty entry.
 * SetupButton then fills that button's image, header and description from the fields with the same
 * number.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class NewsMenuSocial : MonoBehaviour
{
	public void Initialize(ServerObjects.News content)
	{
		m_Content = content;
		base.gameObject.SetActive(true);
		m_BackgroundImage.SetSprite(content.mainImage, false);
		m_SocialItem = GSStaticData<GSSocialLinks>.ByID(m_Content.id);
		if (m_SocialItem != null)
		{
			// Without a matching GSSocialLinks entry, the header and buttons keep their previous
			// state.
			OnInitialize();
		}
	}

	private void OnInitialize()
	{
		m_HeaderText.text = LocUtil.Localize(m_SocialItem.title);
		m_SubheaderText.text = LocUtil.Localize(m_SocialItem.title);
		m_Buttonlinks = GetLinks();
		// GetLinks keeps empty links as empty entries, so button i gets link i+1.
		for (int i = 0; i < m_LinkedButtons.Count; i++)
		{
			m_LinkedButtons[i].onClick.RemoveAllListeners();
			// Buttons past the third never get a listener, since the list holds three entries.
			if (m_Buttonlinks.Count > i && !string.IsNullOrEmpty(m_Buttonlinks[i]))
			{
				// Copying into a local declared inside the loop gives each handler its own link,
				// whereas capturing i would leave every handler reading its final value.
				string link = m_Buttonlinks[i];
				m_LinkedButtons[i].onClick.AddListener(delegate
				{
					OpenLink(link);
				});
			}
			// Button visuals come from the matching numbered fields, as the links do.
			SetupButton(i);
		}
	}

	private List<string> GetLinks()
	{
		List<string> links = new List<string>();
		if (!string.IsNullOrEmpty(m_SocialItem.buttonLink01))
		{
			links.Add(m_SocialItem.buttonLink01);
		}
		else
		{
			links.Add(string.Empty);
		}
		if (!string.IsNullOrEmpty(m_SocialItem.buttonLink02))
		{
			links.Add(m_SocialItem.buttonLink02);
		}
		else
		{
			links.Add(string.Empty);
		}
		if (!string.IsNullOrEmpty(m_SocialItem.buttonLink03))
		{
			links.Add(m_SocialItem.buttonLink03);
		}
		else
		{
			links.Add(string.Empty);
		}
		return links;
	}

	private void OpenLink(string link)
	{
		// Application.OpenURL opens the link with the platform's default handler.
		Application.OpenURL(link);
	}

	private void SetupButton(int index)
	{
		switch (index)
		{
		case 0:
			// An empty image field hides that image and leaves the header and description text
			// untouched. Indices above 2 match no case and do nothing.
			if (string.IsNullOrEmpty(m_SocialItem.buttonImage01))
			{
				m_ButtonImages[index].gameObject.SetActive(false);
				break;
			}
			m_ButtonImages[index].gameObject.SetActive(true);
			m_ButtonImages[index].SetSprite(m_SocialItem.buttonImage01, false);
			m_ButtonHeaders[index].text = LocUtil.Localize(m_SocialItem.buttonHeader01);
			m_ButtonDescriptions[index].text = LocUtil.Localize(m_SocialItem.buttonDescription01);
			break;
		case 1:
			if (string.IsNullOrEmpty(m_SocialItem.buttonImage02))
			{
				m_ButtonImages[index].gameObject.SetActive(false);
				break;
			}
			m_ButtonImages[index].gameObject.SetActive(true);
			m_ButtonImages[index].SetSprite(m_SocialItem.buttonImage02, false);
			m_ButtonHeaders[index].text = LocUtil.Localize(m_SocialItem.buttonHeader02);
			m_ButtonDescriptions[index].text = LocUtil.Localize(m_SocialItem.buttonDescription02);
			break;
		case 2:
			if (string.IsNullOrEmpty(m_SocialItem.buttonImage03))
			{
				m_ButtonImages[index].gameObject.SetActive(false);
				break;
			}
			m_ButtonImages[index].gameObject.SetActive(true);
			m_ButtonImages[index].SetSprite(m_SocialItem.buttonImage03, false);
			m_ButtonHeaders[index].text = LocUtil.Localize(m_SocialItem.buttonHeader03);
			m_ButtonDescriptions[index].text = LocUtil.Localize(m_SocialItem.buttonDescription03);
			break;
		}
	}
}
