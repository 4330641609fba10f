/*
 * Fills each rank label from the highest enum value down. Label 0 gets number 1 and the last
 * GuildRank value, label 1 gets number 2 and the one before it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public partial class GuildRankInfo : MonoBehaviour
{
	public void Initialize()
	{
		GuildRank[] ranks = Enum.GetValues(typeof(GuildRank)) as GuildRank[];
		for (int i = 0; i < rankText.Length; i++)
		{
			int rankIndex = ranks.Length - (i + 1);
			string rankStringForRank = menu_Guild.GetRankStringForRank(ranks[rankIndex]);
			rankText[i].text = string.Format(ScriptLocalization.TXT_Info_RankLocalized, i + 1, rankStringForRank);
		}
	}
}
