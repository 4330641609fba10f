/*
 * Lets the player pick a profile avatar from their heroes. Setup rebuilds one avatar item per
 * hero, strongest first. Tapping an item fills a shared preview widget. Confirming in that widget
 * sends the change to the server, updates the local profile and user stats right away, closes the
 * menu and raises the static OnAvatarChanged event.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class subMenu_EditAvatar : GameMenu, IGameMenu
{
	public static event System.Action OnAvatarChanged;

	public subMenu_EditAvatar()
	  : base()
	{
	}

	protected override void Update()
	{
		base.Update();
		// If the content is shorter than the viewport, both gradients are hidden. Otherwise each
		// gradient shows while there is more to scroll in its direction.
		bool contentFits = m_ScrollRect.content.rect.height < m_ScrollRect.viewport.rect.height;
		m_TopGradient.SetActive(!contentFits && m_ScrollRect.verticalNormalizedPosition < 1f);
		m_BottomGradient.SetActive(!contentFits && m_ScrollRect.verticalNormalizedPosition > 0f);
	}

	public void Setup(global::ServerObjects.PlayerProfile profile)
	{
		while (m_AvatarsParent.childCount > 0)
		{
			Transform child = m_AvatarsParent.GetChild(0);
			// Each child is detached before it is destroyed. Destroy is deferred, so without the
			// detach childCount would not drop and this loop would never end.
			child.SetParent(null);
			Object.Destroy(child.gameObject);
		}
		m_Profile = profile;
		m_SelectedAvatarWidget.gameObject.SetActive(false);
		m_SelectedAvatarWidget.SetSelectedCallback(OnAvatarSelected);
		m_Avatars = new Dictionary<listItem_Avatar, Character>();
		List<Character> heroes = new List<Character>(m_Profile.GetAllHeroes());
		// The comparison is reversed (y against x), which sorts heroes by displayPower from
		// highest to lowest.
		heroes.Sort((x, y) => y.displayPower.CompareTo(x.displayPower));
		foreach (Character hero in heroes)
		{
			GameObject avatarObject = Object.Instantiate(m_AvatarPrefab);
			avatarObject.transform.SetParent(m_AvatarsParent, false);
			listItem_Avatar avatar = avatarObject.GetComponent<listItem_Avatar>();
			avatar.Setup(hero, OnAvatarPotentiallySelected);
			m_Avatars.Add(avatar, hero);
		}
		// Update is called directly so the gradients match the new content without waiting a
		// frame.
		Update();
	}

	private void OnAvatarPotentiallySelected(listItem_Avatar avatar)
	{
		m_SelectedAvatar = avatar;
		// If the preview widget is already showing, it is hidden before being set up again for the
		// newly tapped avatar.
		if (m_SelectedAvatarWidget.gameObject.activeInHierarchy)
			m_SelectedAvatarWidget.gameObject.SetActive(false);
		m_SelectedAvatarWidget.Setup(m_SelectedAvatar, m_Avatars[m_SelectedAvatar]);
	}

	private void OnAvatarSelected(Character character)
	{
		// The server reply is only logged. The menu closes and local state changes right away,
		// whether or not the request succeeds.
		ServerManager.Instance.SendMSG_changeAvatar(character.classID, delegate (ServerObjects.ServerObj_Response response)
		{
			Debug.Log(("avatar changed: " + response.success));
		});
		CloseMenu();
		m_Profile.EditAvatarID(character.classID);
		BlitzHelper.currentUser.Stats.avatarClassID = character.classID;
		if (OnAvatarChanged == null)
			return;
		OnAvatarChanged();
	}

	public void ChangeTopConfig()
	{
		if (!(VillageManager.Instance != null))
			return;
	}
}
