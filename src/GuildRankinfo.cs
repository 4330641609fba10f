/*
 * Fills each label with a numbered, localized rank name, largest enum value first, using the same
 * row-to-rank numbering as GuildRankSelector.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class GuildRankInfo : MonoBehaviour
{
	public Text[] rankText;

	public void Initialize()
	{
		var ranks = System.Enum.GetValues(typeof(GuildRank)) as GuildRank[];

		for (int i = 0; i < rankText.Length; i++)
		{			
			var index = ranks.Length - (i + 1);
			var rankString = menu_Guild.GetRankStringForRank(ranks[index]);
			rankText[i].text = string.Format(I2.Loc.ScriptLocalization.TXT_Info_RankLocalized, i + 1, rankString);
		}
	}
}
