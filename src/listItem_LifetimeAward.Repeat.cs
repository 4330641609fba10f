using UnityEngine;

/// <summary>Shows a <see cref="ServerObjects.LifetimeAward"/>.</summary>
public partial class listItem_LifetimeAward : MonoBehaviour
{
	/// <summary>Sets up this item to show the specified <paramref name="award"/>.</summary>
	/// <param name="award">Server-side data on the award.</param>
	/// <remarks>
	/// This method also looks up client-side data on the award via <see cref="ServerObjects.LifetimeAward.GetAwardData"/>.
	/// </remarks>
	public void Setup(ServerObjects.LifetimeAward award)
	{
		// With no client data the item keeps the award but leaves icons, text and tooltip unset.
		m_Award = award;
		m_AwardData = m_Award.GetAwardData();

		if (m_AwardData == null)
		{
			Debug.LogWarningFormat("Could not find GSLifetimeAward data for {0} at rank {1}",
								   m_Award.LinkingID, m_Award.Rank);
			return;
		}

		m_IconImage.SetSprite(m_AwardData.IconImage);
		m_BackgroundImage.SetSprite(m_AwardData.BackgroundImage);

		GameObject fxPrefab = m_AwardData.FxPrefab;
		if (fxPrefab != null)
			Instantiate(fxPrefab, m_FxParent, false);

		// LocalizedShortText takes the minimum rank as {0}; the tooltip description takes the rank
		// as {0} and the date as {1}.
		m_Text.text = string.Format(m_AwardData.LocalizedShortText, m_AwardData.MinRank);
		m_Text.color = m_AwardData.RankTextColor;

		m_Tooltip.SetCustomTooltip(
			new GSTooltip
			{
				localizedHeaderText = m_AwardData.LocalizedName,
				localizedInfoText = string.Format(m_AwardData.LocalizedDescription, m_Award.Rank, m_Award.Timestamp.ToString("MM/dd/yyyy")),
			});
	}
}
