/*
 * Adds an MM/dd date from the news enable time and shows the More Info button only when the item
 * has more-info text.
 */
using System;
using UnityEngine;

public partial class NewsMenuFeature : NewsMenuContent
{
	protected override void OnInitialize(ServerObjects.News content)
	{
		if (content != null)
		{
			DateTime dateTime = DBTimeHelper.ConvertToDateTime(content.newsEnableTime);
			m_Date.text = dateTime.ToString("MM/dd");
			if (string.IsNullOrEmpty(content.moreInfoText))
			{
				m_ButtonObject.SetActive(false);
			}
			else
			{
				m_ButtonObject.SetActive(true);
				m_ButtonText.text = LocUtil.Localize("TXT_UI_Generic_More_Info_Caps");
			}
			base.gameObject.SetActive(true);
		}
	}
}
