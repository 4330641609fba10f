/*
 * Flag choice item that highlights the flag matching the user's guild flag, or flag 0 when there
 * is no guild, and keeps currentFlagSelected on the highlighted item.
 */
using UnityEngine;

public partial class GuildFlagItem : GuildSelectItem {

	public override void Initialize(int id){
		flagImage.SetSprite(VillageManager.Instance.GetGuildFlag(id));

		if (BlitzHelper.currentUser.guild != null) {

			if (id == BlitzHelper.currentUser.guild.guildInfo.flag) 
			{
				ID = id;
				SetHighlight (true);
				currentFlagSelected = this;
			}
		} else {
			if (id == 0) 
			{
				ID = id;
				SetHighlight (true);
				currentFlagSelected = this;
			}
		}

		base.Initialize (id);
	}

	public override void Click(){

		// Clears the previous pick's highlight before this item takes its place.
		if (currentFlagSelected != null) {
			currentFlagSelected.SetHighlight (false);
		}
			
		currentFlagSelected = this;

		base.Click ();
	}
}
