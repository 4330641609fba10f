/*
 * Fills one guild search result from server guild info: flag, name, level, member count, titan
 * affinity, whether it is public or private, and whether it is open or full. On click it opens
 * that guild's members menu behind a brief loading screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public partial class GuildListItem : MonoBehaviour, IPointerClickHandler {

	public void Initialize(ServerObjects.GuildInfo info){
		// The Guild wrapper built here is kept for the click, which passes it to the members menu.
		guild = new Guild ();
		guild.PopulateFromGuildInfo (info);
		guildIcon.SetSprite (VillageManager.Instance.GetGuildFlag (info.flag));
		guildName.text = info.name;
		guildLevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + guild.guildInfo.level;
		guildMemberCountText.text = guild.guildInfo.numMembers.ToString ();
		Debug.Log ("guildInfo.guildTitanID        = " + guild.guildInfo.guildTitanID);

		if (guild != null && guild.Titan != null) {
			Debug.Log ("guildInfo.Titan.affinityImage = " + guild.Titan.affinityImage);
			property.SetSprite (guild.Titan.affinityImage);
		}
		if(info.guildType == 0)
			guildType.text = ScriptLocalization.TXT_SCRIPTS_GuildMembers_Public;	
		else
			guildType.text = ScriptLocalization.TXT_SCRIPTS_GuildMembers_Private;
		

		// A guild with 49 members reads Open, and one with 50 or more reads Full.
		if(info.numMembers < 50)
			guildOpen.text = ScriptLocalization.TXT_SCRIPTS_GuildListItem_Open;
		else
			guildOpen.text = ScriptLocalization.TXT_SCRIPTS_GuildListItem_Full;

	}

	public void OnPointerClick (PointerEventData eventData){
		Debug.Log ("Clicked GuildListItem");

		LoadingManager.Instance.ShowSmallLoad (0.6f, () => {
			VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, 
				menu => {
					menu.Setup(guild);
				}
			);
		});

	}
}
