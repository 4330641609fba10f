/*
 * Shows one news item in full: Initialize fills the title, body, image and date from a News object
 * and then activates the panel. While it is active, Update shows or hides the top and bottom
 * scroll gradients each frame, and OnExitClicked restores the mail menu's main view before hiding
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using DG.Tweening;
using System;

//------------------------------------------------------------------------
// NewsMoreInfo
//------------------------------------------------------------------------
public partial class NewsMoreInfo : MonoBehaviour
{
    public void Initialize(News content)
    {
        // A null item returns early, so the panel keeps its previous text and stays in whatever
        // active state it had.
        if (content == null)
            return;

        m_TitleText.text = content.title;
        m_BodyText.text = content.moreInfoText;
        m_MainImage.SetSprite(content.moreInfoImage, false);
        DateTime newsTime = DBTimeHelper.ConvertToDateTime(content.newsEnableTime);
        m_DateText.text = newsTime.ToShortDateString();
        
        gameObject.SetActive(true);
    }


    private void LoadSprite(Image image, string path)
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

    private void Update()
    {
        SetScrollGradients();
    }

    private void SetScrollGradients()
    {
        Rect contentRect = m_ScrollRect.content.rect;

        // Content shorter than the viewport cannot scroll, so both gradients are hidden.
        if (contentRect.height < m_ScrollRect.viewport.rect.height)
        {
            m_TopGradient.SetActive(false);
            m_BottomGradient.SetActive(false);
        }
        else
        {
            // verticalNormalizedPosition runs from 1 at the top to 0 at the bottom, so at 0.5 both
            // gradients show and at 0.995 only the bottom one does.
            if (m_ScrollRect.verticalNormalizedPosition > 0.99f)
            {
                m_TopGradient.SetActive(false);
            }
            else
            {
                m_TopGradient.SetActive(true);
            }

            if (m_ScrollRect.verticalNormalizedPosition < 0.01f)
            {
                m_BottomGradient.SetActive(false);
            }
            else
            {
                m_BottomGradient.SetActive(true);
            }
        }
    }

    public void OnExitClicked()
    {
        VillageManager.TryGetMenu<menu_Mail>().RevealMainMenu();

        gameObject.SetActive(false);
    }
}
