/*
 * Drives the guild hub menu, where a player browses or searches public guilds, creates a new
 * guild, or edits the settings of the guild they belong to. Setup gates entry by player level,
 * fetches the browse list from GuildManager, builds the flag and language pickers, fills the form
 * from the current guild if there is one, and picks a tab from the GuildHubType. Every form
 * control writes to shared fields such as currentTitanId, currentGuildType, languageId and
 * currentFlag, then calls OnEndEdit to refresh the create or edit button. GuildCreateClick and
 * GuildEditClick package those fields into a Guild and send it to the server. LoadTitan renders
 * the chosen titan into a render texture through the "guildHub" camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using I2.Loc;

public partial class menu_GuildHub : GameMenu, IGameMenu {
	/// <summary>
	/// Guild data for each spawned list item, kept index-aligned with allGuildsGO so PropertyClick
	/// and ChangeGuildEntries can pair entry i with item i.
	/// </summary>
	public List<ServerObjects.GuildInfo> allGuilds = new List<ServerObjects.GuildInfo>();
	/// <summary>
	/// Unfiltered browse results from Setup, private guilds included; ChangedCharacters restores
	/// the list from here when the search field is emptied.
	/// </summary>
	public List<ServerObjects.GuildInfo> defaultGuildInfos = new List<ServerObjects.GuildInfo>();

	/// <summary>
	/// Display text indexed by guildType, where 0 is open to anyone and 1 is private.
	/// </summary>
	public List<string> guildTypes = new List<string>{ ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin, ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private };

  public int currentMinGuildPlayerLevel = 1;

	[System.Serializable]
	public partial class PositionData {
	}

	[System.Serializable]
	public partial class PropertySelect {}

	/// <summary>
	/// Affinity filter buttons; PropertyClick highlights the one whose affinity equals the clicked
	/// property.
	/// </summary>
	public List<PropertySelect> propSelect = new List<PropertySelect>();
	
	public List<GuildListItem> allGuildsGO = new List<GuildListItem>();
	public List<GuildFlagItem> guildFlagItems = new List<GuildFlagItem>();
	
	private bool canCreate = true;
	/// <summary>
	/// Set by OnEndEdit in edit mode, true only when a field differs from the stored guild, and
	/// checked by GuildEditClick before sending.
	/// </summary>
	private bool canEdit = true;
	
	public menu_GuildHub() : base() {}
	
	/// <summary>
	/// Copies the current user's guild info into the form fields and labels. Callers must ensure
	/// guild and guildInfo are non-null, and languageId must be a valid index into
	/// VillageManager.Instance.languages.
	/// </summary>
	public void FillGuildData(){
		currentTitanId = BlitzHelper.currentUser.guild.guildInfo.guildTitanID;
		currentMinGuildPlayerLevel = BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel;
		currentGuildType = BlitzHelper.currentUser.guild.guildInfo.guildType;
		languageId = BlitzHelper.currentUser.guild.guildInfo.language;
		languageText.text = VillageManager.Instance.languages[languageId];
		
		guildNameInput.text = BlitzHelper.currentUser.guild.guildInfo.name;
		currentFlag = BlitzHelper.currentUser.guild.guildInfo.flag;
		guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(BlitzHelper.currentUser.guild.guildInfo.flag));
		guildTypeText.text = guildTypes[BlitzHelper.currentUser.guild.guildInfo.guildType];
		if (currentGuildType == 0){
			guildTypeText.text = ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin;
		} else {
			guildTypeText.text = ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private;
		}
		minPlayerLevelText.text = ScriptLocalization.TXT_UI_Generic_Level + " " + BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel;
		guildDescriptionInput.text = BlitzHelper.currentUser.guild.guildInfo.description;
	}
	
	public void ChangeTopConfig(){
		if (VillageManager.Instance != null){
			VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, false, false, false);
		}
	}

	/// <summary>
	/// Runs once when the hub opens. Below the "guild" unlock level it closes the menu and shows a
	/// tooltip that names the required level, then returns before any UI is built.
	/// </summary>
	public void Setup(GuildHubType type){
		int unlockLevel = GSLevelUnlock.ByFeature("guild");
		if(BlitzHelper.currentUser.GetLevel() < unlockLevel)
		{
			CloseMenu();
			GSTooltip tip = new GSTooltip();
	      	tip.localizedHeaderText = ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild;
	      	tip.localizedInfoText = string.Format(ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, unlockLevel);

	        Tooltip.Get().OpenTooltip(tip);
			return;
		}

		// The hub stays invisible until the browse request answers; other hub types become visible
		// at once in the else branch.
		canvasGroup.alpha = 0;

		currentType = type;

		if(type == GuildHubType.Browse || type == GuildHubType.Search){
			GuildManager.Instance.Browse((ServerObjects.ServerObj_Response resp) => {
				// The callback can arrive after the menu is gone, so it returns early if this
				// object no longer exists.
				if (!this.gameObject){
					return;
				}
				
				if(resp.success){
					//Guild has data about the guild the player is a part of. 
					// If the server returns null for that, that means the player is not a member.
					
					if (resp.guildList != null)
					{
						for( int i =0; i < resp.guildList.Length; i++)
						{
							defaultGuildInfos.Add(resp.guildList[i]);
						}

						PopulateGuildList(resp.guildList);
						PropertyClick("All");
					}
					
					// A guild arriving for a user with no local guild, and without error code 6,
					// is stored as the user's guild. The popup then opens menu_Guild and closes
					// the hub. Returning here leaves alpha at 0 and skips HideSmallLoad.
					if (BlitzHelper.currentUser.guild == null && resp.guildInfo != null && resp.guildInfo.errorCode != 6) {
						BlitzHelper.currentUser.guild = new Guild();
						BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
						PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildAccept_Header, 
						                                     ScriptLocalization.TXT_SCRIPTS_GuildAccept_Description, 				                                    
						                                     delegate{
							VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, delegate (menu_Guild menu) {
								menu.Setup(null);
							});
							CloseMenu();
						});
						return;
					}
				} else {
					Debug.Log(resp);
				}
				canvasGroup.alpha = 1;

				LoadingManager.Instance.HideSmallLoad ();
			});
		} else {
			canvasGroup.alpha = 1;
			LoadingManager.Instance.HideSmallLoad();
		}
		
		// One picker item per flag, initialized with its index as ID; PickAFlagClick searches
		// guildFlagItems by that ID.
		for(int i = 0; i < VillageManager.Instance.flags.Count; i++) {
			GameObject go = GameObject.Instantiate(guildFlagItemPrefab);
			go.transform.SetParent(guildFlagTransform, false);
			go.transform.localScale = Vector3.one;
			GuildFlagItem item = go.GetComponent<GuildFlagItem>();
			item.Initialize(i);
			guildFlagItems.Add(item);
		}
		
		// Language items are initialized by index but not stored, so OkayLanguageClick reads the
		// selection through GuildLanguageItem.currentLanguageSelected.
		for(int i = 0; i < VillageManager.Instance.languageFlags.Count; i++) {
			GameObject go = GameObject.Instantiate(guildLanguageItemPrefab);
			go.transform.SetParent(guildLanguageTransform, false);
			go.transform.localScale = Vector3.one;
			GuildLanguageItem item = go.GetComponent<GuildLanguageItem>();
			item.Initialize(i);
			item.languageText.text = VillageManager.Instance.languages[i];
		}
		
		if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null)
		{
			FillGuildData();
			
			// Positive titan ids load that titan; zero or negative ids load the empty state.
			if (BlitzHelper.currentUser.guild.guildInfo.guildTitanID > 0) {
				LoadTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
			} else {
				LoadTitan(0);
			}
		} else {
      // No guild: the form starts at level 1, flag 0, open to anyone, with no titan.
      currentMinGuildPlayerLevel = 1;
			minPlayerLevelText.text = ScriptLocalization.TXT_UI_Generic_Level + " " + currentMinGuildPlayerLevel;
			
			currentFlag = 0;
			guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(currentFlag));
			guildTypeText.text = ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin;
			
			LoadTitan(0);
			Debug.Log("We don't have a titan!");
		}

		// Edit locks the name and shows only the edit button. Search hides the create tab. Browse
		// shows both tabs and opens on search.
		if (type == GuildHubType.Edit) {
			guildNameInput.readOnly = true;
			guildNameInput.interactable = false;
			tabCreate.SetActive(false);
			tabSearch.SetActive(false);
			costButton.SetActive(false);
			editButton.SetActive(true);
			EditGuildClick();
		} else if (type == GuildHubType.Search) {
			searchGuildMask.enabled = false;
			tabCreate.SetActive(false);
			tabSearch.SetActive(true);
			SearchGuildTabClick();
		} else {
			tabCreate.SetActive(true);
			tabSearch.SetActive(true);
			SearchGuildTabClick();
		}
		
		// Called last so the buttons reflect the fields and mode set above.
		OnEndEdit();
		StartCoroutine(WaitAFrame());
	}

	/// <summary>
	/// The create button is greyed unless the player has the creation coins, a titan is chosen and
	/// the name matches the server regex.
	/// </summary>
	public void NameChange() {
		UIDesaturater.SetDesaturated(costButton, !HasEnoughCoins() || currentTitanId == 0 || !ValidateGuildName(guildNameInput.text));
	}
	
	/// <summary>
	/// Creates the render texture at the end of the frame, sized from rawImageRect as it is then.
	/// </summary>
	private IEnumerator WaitAFrame(){
		yield return new WaitForEndOfFrame();
		rawImage.texture = CameraManager.Instance.MakeRenderTexture ("guildHub", (int)rawImageRect.rect.width, (int)rawImageRect.rect.height, 24);
	}
	
	/// <summary>
	/// Replaces the displayed titan with id, or clears it when id is 0, and updates the name,
	/// affinity and bonus widgets. It also calls OnEndEdit, since the titan choice affects whether
	/// create or save is allowed.
	/// </summary>
	public void LoadTitan(int id){
		if (currentTitanGO != null)
			GameObject.Destroy(currentTitanGO);
		Debug.Log("Menu_GuildHub LoadTitan id = " + id);
		float scale = 1f;
		
		currentTitanId = id;

		OnEndEdit();

		// Both titanValues and cameraValues need an entry whose id equals the titan id. The loops
		// do not break, so the last matching entry is used.
		if (currentTitanId > 0){
			PositionData pdata = null;
			int i;
			for (i = 0; i < titanValues.Length; i++){
				if (titanValues[i].id == id)
					pdata = titanValues[i];
			}
			
			PositionData cdata = null;
			for (i = 0; i < cameraValues.Length; i++){
				if (cameraValues[i].id == id)
					cdata = cameraValues[i];
			}
			
			CameraManager.Instance.ChangeCameraDimensions("guildHub", cdata.pos, Quaternion.Euler(cdata.rot), cdata.size);
			
			// The model loads through a callback. currentTitanGO is only set once the load hands
			// back a GameObject, so the Destroy above removes only a model that has finished
			// loading.
			MenuModelLoader.Load3DModel(id, null, pdata.pos, Quaternion.Euler(pdata.rot), 
			                            scale,                                    
			                            CameraManager.Instance.GetCamera("guildHub"),                       
			                            this.gameObject, 
			                            delegate(GameObject go) {
				if(go) {
					Core.Util.SetLayer(go, LayerMask.NameToLayer("character layer"), true);
					currentTitanGO = go;
					go.transform.localScale = new Vector3 (scale, scale, scale);
				}
			
			});	
			UIDesaturater.SetDesaturated(costButton, !HasEnoughCoins() || currentTitanId == 0 || !ValidateGuildName(guildNameInput.text));
		}

		// In a guild, titan display data comes from the guild's Titan object, and the bonus uses
		// the level from the guild's titanList, defaulting to 1 when that titan has no entry.
		if (BlitzHelper.currentUser.guild != null)
		{
		
			// RefreshTitanData sets up the Titan for this id before it is dereferenced below.
			BlitzHelper.currentUser.guild.RefreshTitanData(id);
			
			Debug.Log("Refreshing Titan Data on GuildHub in a guild");

			if (titanProperty != null) {
				titanProperty.SetSprite(BlitzHelper.currentUser.guild.Titan.affinityImage);
			}
			
			if (titanName != null)
				titanName.text = BlitzHelper.currentUser.guild.Titan.localizedDisplayName.ToUpper();
			
			
			if (bonusTitanText != null) {

				ServerObjects.TitanListData titanData = null;
				BlitzHelper.currentUser.guild.guildInfo.titanList.TryGetValue(currentTitanId, out titanData);

				int titanLevel = 1;
				if(titanData != null){
					titanLevel = titanData.level;
				}
				menu_Guild.SetTitanBonusText(bonusTitanText, currentTitanId, titanLevel);					
			}
			
			buttonBrowse.SetActive(false);
			buttonSwitch.SetActive(true);
			SetTitanDataActive(true);
			gameObject.SetActive(true);

		} else if (id > 0) {
			GSCharacter titan = GSCharacter.ByClassID(id);
			titanProperty.gameObject.SetActive(true);
			titanName.gameObject.SetActive(true);
			Debug.Log("Refreshing Titan Data on GuildHub NOT in a guild");
			if (titanProperty != null) {
				titanProperty.SetSprite(titan.affinityImage);
			}
			
			if (titanName != null){
				titanName.text = titan.localizedDisplayName.ToUpper();
			}
			
			if (bonusTitanText != null) {
				bonusTitanText.text = ScriptLocalization.TXT_SCRIPTS_GuildHub_NullTitanData;
			}
			
			if (bonusTitanText != null) {
				menu_Guild.SetTitanBonusText( bonusTitanText, id, 1);					
			}
			
			buttonSwitch.SetActive(true);
			buttonBrowse.SetActive(false);
			SetTitanDataActive(true);
			
		} else {
			if (bonusTitanText != null) {
				bonusTitanText.text = ScriptLocalization.TXT_SCRIPTS_GuildHub_NullTitanData;
			}
			
			buttonBrowse.SetActive(true);
			buttonSwitch.SetActive(false);
			SetTitanDataActive(false);
		}
	}
	
	/// <summary>
	/// The empty-titan background and icon are shown exactly when titan data is not.
	/// </summary>
	public void SetTitanDataActive(bool enable) {
		emptyTitanBackground.SetActive(!enable);
		emptyPropertyIcon.SetActive(!enable);
	}
	
	/// <summary>
	/// Spawns one list item for each non-private guild and appends it to both allGuildsGO and
	/// allGuilds, so the two lists grow in step.
	/// </summary>
	private void PopulateGuildList(ServerObjects.GuildInfo[] guilds) {

		for(int i = 0; i < guilds.Length; i++)
		{
			if (guilds[i].guildType == 1) // type 1 == private
				continue;

			Debug.Log(guilds[i].name);
			GameObject go = GameObject.Instantiate(guildListItemPrefab);
			go.transform.SetParent(guildListTransform, false);
			go.transform.localScale = Vector3.one;
			GuildListItem item = go.GetComponent<GuildListItem>();
			item.Initialize(guilds[i]);
			allGuildsGO.Add(item);
			allGuilds.Add(guilds[i]);
		}

	}
	
	/// <summary>
	/// Shows only the guilds whose titan affinity equals property, or every one when property is
	/// "All". Guilds whose titan id resolves to no character keep their current visibility.
	/// </summary>
	public void PropertyClick(string property) {
		Debug.Log("PropertyClick = " + property);
		for(int i = 0; i < propSelect.Count; i++) {
			propSelect[i].selectImage.SetActive( propSelect[i].affinity == property);
		}
		
		for(int i = 0; i < allGuilds.Count; i++) {
			if (allGuilds[i] == null)
				continue;
			
			GSCharacter titan = GSCharacter.ByClassID(allGuilds[i].guildTitanID);
			
			if (titan == null)
				continue;

			if (allGuildsGO[i] == null)
				continue;
			
			allGuildsGO[i].gameObject.SetActive(titan.affinity == property || property == "All");
		}
	}

	/// <summary>
	/// A search needs at least 3 characters. The button and field stay disabled until the response
	/// arrives, which blocks overlapping requests.
	/// </summary>
	public void SearchClick(){
		if(!string.IsNullOrEmpty(searchFieldInput.text) && searchFieldInput.text.Length > 2)
		{
			m_SearchButton.interactable = false;
			m_SearchDesat.SetGreyscaled(true);
			searchFieldInput.interactable = false;

			GuildManager.Instance.SearchForGuild(searchFieldInput.text, delegate(ServerObjects.ServerObj_Response response){
				// The response's success flag is not checked. A null guildList goes through
				// ChangeGuildEntries and hides every item.
				ChangeGuildEntries(response.guildList);

				m_SearchButton.interactable = true;
				m_SearchDesat.SetGreyscaled(false);
				searchFieldInput.interactable = true;
			});
		}
		else
		{
			Tooltip.Get().OpenTooltip("NotEnoughCharacters");
		}
	}


	/// <summary>
	/// Clearing the field puts the browse results back, and the text turns grey while the field is
	/// empty.
	/// </summary>
	public void ChangedCharacters(){
		if(string.IsNullOrEmpty(searchFieldInput.text))
		{
			ChangeGuildEntries(defaultGuildInfos.ToArray());
		}

		searchFieldInput.textComponent.color = (!string.IsNullOrEmpty(searchFieldInput.text)) ? Color.white : Color.grey;
	}


	/// <summary>
	/// Shows guilds by reusing the existing list items first. When no items exist yet, it spawns
	/// them directly, since PopulateGuildList does its own private-guild filtering.
	/// </summary>
	private void ChangeGuildEntries(ServerObjects.GuildInfo[] guilds)
	{
		if(allGuildsGO.Count <= 0)
		{
			if(guilds != null)
				PopulateGuildList(guilds);
			return;
		}

		List<ServerObjects.GuildInfo> newGuilds = new List<ServerObjects.GuildInfo>();
		
		if(guilds != null)
		{
			for(int i = 0; i < guilds.Length; i++ )
			{
				if (guilds[i].guildType != 1) // type 1 == private
					newGuilds.Add(guilds[i]);
			}
		}
		// From here on guilds is never null, although it may be empty, in which case every item is
		// hidden.
		guilds = newGuilds.ToArray();

		// Existing items are reused in order. The first guilds.Length items get new data and the
		// rest are hidden. Example: 5 items and 3 results show 3 items and hide 2. Private guilds
		// were already left out above.
		for(int i = 0; i < allGuildsGO.Count; i++)
		{
			if(guilds != null && guilds.Length > i )	
			{
				allGuildsGO[i].Initialize(guilds[i]);
				allGuildsGO[i].gameObject.SetActive(true);
				allGuilds[i] = guilds[i];
				// Each reused result is removed from the front of newGuilds, so only the results
				// beyond the existing item count remain. Example: 3 items and 5 public results
				// reuse 3 items, and 2 new items are spawned below.
				newGuilds.RemoveAt(0);
			}
			else
			{
				allGuildsGO[i].gameObject.SetActive(false);
			}
		}

		if(newGuilds.Count > 0)
		{
			PopulateGuildList(newGuilds.ToArray());
		}
	}
	

	/// <summary>
	/// The create and edit tabs share createGuildGO; they differ in banner text and in which tab
	/// masks are enabled.
	/// </summary>
	public void CreateGuildTabClick() {
		bannerText.text = ScriptLocalization.TXT_UI_Guilds_Create_Title;
		createGuildMask.enabled = false;
		searchGuildMask.enabled = true;
		createGuildGO.SetActive(true);
		searchGuildGO.SetActive(false);
	}
	
	public void SearchGuildTabClick() {
		bannerText.text = ScriptLocalization.TXT_UI_Guilds_Search_Title;
		createGuildMask.enabled = true;
		searchGuildMask.enabled = false;
		createGuildGO.SetActive(false);
		searchGuildGO.SetActive(true);
	}

	public void EditGuildClick() {
		bannerText.text = ScriptLocalization.TXT_UI_Guilds_Edit_Title;
		createGuildMask.enabled = false;
		searchGuildMask.enabled = false;
		createGuildGO.SetActive(true);
		searchGuildGO.SetActive(false);
	}

	/// <summary>
	/// Sends the edited fields as a new Guild object. It does nothing unless OnEndEdit found a
	/// change.
	/// </summary>
	public void GuildEditClick() {
		if (!canEdit)
			return;
		
		Guild editGuild = new Guild();
		editGuild.guildInfo = new ServerObjects.GuildInfo();
		editGuild.guildInfo.name = guildNameInput.text;
		editGuild.guildInfo.description = guildDescriptionInput.text;
		editGuild.guildInfo.guildType = currentGuildType;
		editGuild.guildInfo.minPlayerLevel = currentMinGuildPlayerLevel;
		editGuild.guildInfo.language = languageId;
		editGuild.guildInfo.flag = currentFlag;
		editGuild.guildInfo.flagColour = 0;
		editGuild.guildInfo.guildTitanID = currentTitanId;
		
		GuildManager.Instance.Edit(editGuild, delegate (ServerObjects.ServerObj_Response resp){
			LoadingManager.Instance.DisableInputBlocker();
			if(resp.success){
				Debug.Log("Edit Guild Success!");
				// After repopulating from the server reply, the local titan id is forced to
				// currentTitanId. Level and experience come from titanList, or 1 and 0 when the
				// titan has no entry.
				BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
				BlitzHelper.currentUser.guild.guildInfo.guildTitanID = currentTitanId;
				
				ServerObjects.TitanListData tLD = null;
				BlitzHelper.currentUser.guild.guildInfo.titanList.TryGetValue(currentTitanId,out tLD);
				
				BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl = (tLD == null) ? 1 : tLD.level;
				BlitzHelper.currentUser.guild.guildInfo.currentTitanExp = (tLD == null) ? 0 : tLD.exp;
				
				BlitzHelper.currentUser.guild.RefreshTitanData(currentTitanId);
				
				CloseMenu();

				// Any guild or guild member menu already open is refreshed so it shows the saved
				// data.
				if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild)) {
					menu_Guild menu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
					menu.RefreshGuildInfo(true);
				}
				
				if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildMembers)) {
					menu_GuildMembers menu = VillageManager.Instance.GetMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers);
					menu.RefreshGuildData();
				}
				
			} else {
				// On failure the server's error text is shown, and the popup's answer is ignored.
				PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_Connection_FatalError, resp.error, delegate(bool b) {
				});
			}
			Debug.Log(resp);
		});
	}

	/// <summary>
	/// Checks run in order: enough coins, a titan chosen, a non-empty name matching the regex, then
	/// the profanity filter. The first failure returns before anything is sent.
	/// </summary>
	public void GuildCreateClick() {
		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSProperties.ByIdAsInt("guild creation cost"), true))
			return;

		if (currentTitanId == 0)
			return;

		if (guildNameInput.text == string.Empty || !ValidateGuildName(guildNameInput.text))
			return;
		
		if (BadwordsFilter.ContainsBadWords(guildNameInput.text))
		{
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName,ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity);
			return;
		}
		
		tooltipCreate.enabled = false;
		tooltipCreate.ForceOff();
		
		// The input blocker stays on until the server answers.
		LoadingManager.Instance.EnableInputBlocker();
		
		Guild createGuild = new Guild();
		createGuild.guildInfo = new ServerObjects.GuildInfo();
		createGuild.guildInfo.name = guildNameInput.text;
		createGuild.guildInfo.description = guildDescriptionInput.text;
		createGuild.guildInfo.guildType = currentGuildType;
		createGuild.guildInfo.minPlayerLevel = currentMinGuildPlayerLevel;
		createGuild.guildInfo.language = languageId;
		createGuild.guildInfo.flag = currentFlag;
		createGuild.guildInfo.flagColour = 0;
		
		createGuild.guildInfo.guildTitanID = currentTitanId;
		
		GuildManager.Instance.Create(createGuild
		                             , delegate(ServerObjects.ServerObj_Response resp){
			LoadingManager.Instance.DisableInputBlocker();
			if(resp.success){
				// Error 1 means an invalid name, and the message is picked from the local name
				// length. For example, "Ab" gets the too-short message, a 16-character name gets
				// the too-long message, and any other invalid name gets the generic invalid-name
				// message.
				if (resp.errorCode == 1) {
					if (guildNameInput.text.Length < 4)
						PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortMessage);
					else if (guildNameInput.text.Length > 15)
						PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongMessage);
					else
						PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_InvalidGuildNameTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_InvalidGuildNameMessage);
				} else if (resp.errorCode == 2) {
					PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseMessage);
				} else if (resp.errorCode != 0) {
					PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericMessage);
				} else {
					// The stored guild is the Guild built in this method from the form, not a copy
					// returned by the server.
					if (resp.guildID > 0) {
						Debug.Log("Saving guild to local User");
						BlitzHelper.currentUser.guild = createGuild;
						AnalyticsManager.Instance.GuildCreated();
					}
					
					VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, delegate (menu_Guild menu) {
							menu.Setup(null);
							CloseMenu();
					});
					
					QuestManager.Instance.OnGuildJoinedOrCreated();
				}
			}
		});
	}

	/// <summary>
	/// Only two types exist, so each click flips between 0 and 1, which is why the right arrow
	/// simply reuses this method.
	/// </summary>
	public void GuildTypeLeftClick() {
		if (currentGuildType == 0){
			currentGuildType = 1;
			guildTypeText.text = ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private;
		} else {
			currentGuildType = 0;
			guildTypeText.text =ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin;
		}
		OnEndEdit();
	}
	
	public void GuildTypeRightClick() {
		GuildTypeLeftClick();
	}
	
	/// <summary>
	/// The level is clamped to 1..GUILDPLAYERLEVELMAX. For example, left at level 1 gives 0, which
	/// clamps back to 1, so the arrows stop at the ends instead of wrapping.
	/// </summary>
	public void GuildMinLevelLeftClick() {
		currentMinGuildPlayerLevel --;
		
    currentMinGuildPlayerLevel = Mathf.Clamp(currentMinGuildPlayerLevel, 1, GUILDPLAYERLEVELMAX);
		minPlayerLevelText.text = ScriptLocalization.TXT_UI_Generic_Level + " " + currentMinGuildPlayerLevel;
		OnEndEdit();
	}
	
	public void GuildMinLevelRightClick() {
		currentMinGuildPlayerLevel ++;

    currentMinGuildPlayerLevel = Mathf.Clamp(currentMinGuildPlayerLevel, 1, GUILDPLAYERLEVELMAX);
		minPlayerLevelText.text = ScriptLocalization.TXT_UI_Generic_Level + " " + currentMinGuildPlayerLevel;
		OnEndEdit();
	}
	
	/// <summary>
	/// Clamped to 0..GUILDLANGUAGEMAX, which must be a valid index into
	/// VillageManager.Instance.languages.
	/// </summary>
	public void LanguageLeftClick() {
		languageId --;
		languageId = Mathf.Clamp(languageId, 0, GUILDLANGUAGEMAX);
		languageText.text = VillageManager.Instance.languages[languageId];
		OnEndEdit();
	}
	
	public void LanguageRightClick() {
		languageId ++;
		languageId = Mathf.Clamp(languageId, 0, GUILDLANGUAGEMAX);
		languageText.text = VillageManager.Instance.languages[languageId];
		OnEndEdit();
	}
	
	/// <summary>
	/// Clicks the item that matches currentFlag so the picker opens with the current flag selected.
	/// OkayFlagClick then reads that selection from GuildFlagItem.currentFlagSelected.
	/// </summary>
	public void PickAFlagClick() {
		blackBackground.SetActive(true);
		GuildFlagItem item = null;
		foreach (GuildFlagItem i in guildFlagItems) {
			if (i.ID == currentFlag) {
				item = i;
				break;
			}
		}
		if (item != null)
			item.Click();
		
		ZoopAnimation.StartZoop(pickAFlagGO, true); 
	}
	
	public void ClosePickAFlag() {
		blackBackground.SetActive(false);
		ZoopAnimation.StartZoop(pickAFlagGO);
	}
	
	public void PickALanguageClick() {
		blackBackground.SetActive(true);
		ZoopAnimation.StartZoop(pickALanguageGO, true); 
	}

	public void CloseLanguage() {
		blackBackground.SetActive(false);
		ZoopAnimation.StartZoop(pickALanguageGO); 
	}
	
	/// <summary>
	/// Releases the titan model and the "guildHub" camera before the base class closes the menu.
	/// </summary>
	public override void OnMenuClose () {

		if (currentTitanGO != null)
			GameObject.Destroy(currentTitanGO);
		
		MenuModelLoader.Unload3DModel(currentTitanId);
		if (CameraManager.Instance != null)
			CameraManager.Instance.DeactivateCamera("guildHub");
			
		base.OnMenuClose();
	}
	
	/// <summary>
	/// The first argument tells the gods menu whether the user has no guild.
	/// </summary>
	public void SwitchGod() {
		VillageManager.Instance.OpenMenu<menu_GuildGods>(VillageManager.MenuType.Menu_GuildGods, delegate(menu_GuildGods menu) {
			menu.Setup((BlitzHelper.currentUser.guild == null), currentTitanId);
		});
	}

	/// <summary>
	/// Compares each form field with the user's stored guild info, so it needs a non-null guild. A
	/// titan change is checked first and sends an analytics event. Because OnEndEdit calls this
	/// method after each edit, that event fires every time while the titan differs.
	/// </summary>
	public bool DidGuildInfoChange() {
		if ( currentTitanId != BlitzHelper.currentUser.guild.guildInfo.guildTitanID)
		{
			AnalyticsManager.Instance.GuildTitanChanged(currentTitanId);
			return true;
		}

		if (guildNameInput.text != BlitzHelper.currentUser.guild.guildInfo.name)
			return true;
		
		if (guildDescriptionInput.text != BlitzHelper.currentUser.guild.guildInfo.description)
			return true;
		
		if (languageId != BlitzHelper.currentUser.guild.guildInfo.language)
			return true;
		
		if (currentGuildType != BlitzHelper.currentUser.guild.guildInfo.guildType)
			return true;
		
		if (currentMinGuildPlayerLevel != BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel)
			return true;
		
		if (currentFlag != BlitzHelper.currentUser.guild.guildInfo.flag)
			return true;
		
		
		return false;
	}
	
	/// <summary>
	/// Updates the action button after any field change. In edit mode the save button is enabled
	/// only when something changed. In create mode the missing-field tooltip shows only once coins
	/// are sufficient, and a missing name is reported before a missing titan.
	/// </summary>
	public void OnEndEdit() {
		
		if (currentType == GuildHubType.Edit) {
			bool changed = DidGuildInfoChange();
			UIDesaturater.SetDesaturated(editButton, !changed);
			if (changed) {
				editButtonText.text = ScriptLocalization.TXT_UI_GuildMenu_Save.ToUpper();;
			} else {
				editButtonText.text = ScriptLocalization.TXT_UI_GuildMenu_Edit.ToUpper();;
			}
			canEdit = changed;
			
			tooltipEdit.enabled = !changed;
		} else {
			if (!HasEnoughCoins()) {
				tooltipCreate.enabled = false;
			} else {
				if (guildNameInput.text == string.Empty) {
					tooltipCreate.SetTooltip("MissingGuildName");
					tooltipCreate.enabled = true;
				} else if (currentTitanId == 0) {
					tooltipCreate.SetTooltip("MissingTitan");
					tooltipCreate.enabled = true;
				} else {
					tooltipCreate.enabled = false;
				}
			}
			UIDesaturater.SetDesaturated(costButton, !HasEnoughCoins() || currentTitanId == 0 || !ValidateGuildName(guildNameInput.text));
		}
	}
	
	/// <summary>
	/// Passes false to UserHasResources, unlike GuildCreateClick, which passes true.
	/// </summary>
	public bool HasEnoughCoins() {
		return BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSProperties.ByIdAsInt("guild creation cost"), false);
	}
	
	/// <summary>
	/// Applies the picker selection only if one exists; otherwise the picker stays open.
	/// </summary>
	public void OkayFlagClick() {
		if (GuildFlagItem.currentFlagSelected != null) {
			
			currentFlag = GuildFlagItem.currentFlagSelected.ID;
			guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(currentFlag));
			
			ZoopAnimation.StartZoop(pickAFlagGO);
			blackBackground.SetActive(false);
			OnEndEdit();
		}
	}
	
	public void OkayLanguageClick() {
		if (GuildLanguageItem.currentLanguageSelected != null) {
			languageText.text = VillageManager.Instance.languages[GuildLanguageItem.currentLanguageSelected.ID];
			languageId = GuildLanguageItem.currentLanguageSelected.ID;
			
			ZoopAnimation.StartZoop(pickALanguageGO);
			blackBackground.SetActive(false);
			OnEndEdit();
		}
	}
	
	/// <summary>
	/// Needs a titan to be chosen; the tooltip is keyed by the titan's affinity string.
	/// </summary>
	public void OnPropertyClicked() {
		GSCharacter titan = GSCharacter.ByClassID(currentTitanId);
		Tooltip.Get().OpenTooltip(titan.affinity);
	}
	
	/// <summary>
	/// The pattern comes from the server property "guild_validation_regex" and is rebuilt on each
	/// call. Any match anywhere in the input passes, so whole-name checks depend on the pattern's
	/// own anchors.
	/// </summary>
	private bool ValidateGuildName(string input){
		Regex guildNameRegex = new Regex(GSProperties.ByIdAsString("guild_validation_regex"));
		return guildNameRegex.Matches(input).Count > 0;
	}
	
	protected override void Update(){
		base.Update();
	}
}
