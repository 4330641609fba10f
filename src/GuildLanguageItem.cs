/*
 * Language choice item that highlights the language matching the user's guild, or ID 0 when there
 * is no guild, and whose Click moves the highlight from currentLanguageSelected to itself.
 */
using UnityEngine;

public partial class GuildLanguageItem : GuildSelectItem {

	public override void Initialize(int id){

		if (BlitzHelper.currentUser.guild != null) {

			if (id == BlitzHelper.currentUser.guild.guildInfo.language) {

				ID = id;
				SetHighlight (true);
				currentLanguageSelected = this;
			}
		} else {
			if (id ==0) {

				ID = id;
				SetHighlight (true);
				currentLanguageSelected = this;
			}
		}
		base.Initialize (id);
	}

	public override void Click(){

		if (currentLanguageSelected != null) {
			currentLanguageSelected.SetHighlight (false);
		}

		currentLanguageSelected = this;

		base.Click ();
	}
}
