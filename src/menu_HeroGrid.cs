/*
 * Shows the hero collection grid: owned heroes first, then unowned heroes, then upcoming ones,
 * narrowed by an affinity filter. Setup calls FillHeroBox, which builds one data source per hero
 * and uses m_InstantiatedClassIDs so a class appears only once. The filter lives in a static
 * field, so it survives reopening the grid and is cleared only on the way back to the village.
 * Update loads a shared environment asset once through static fields. Tapping an owned hero opens
 * the collections menu, and tapping any other hero opens an info menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class menu_HeroGrid : GameMenu, IGameMenu
{
	public menu_HeroGrid()
	{
		this.m_InstantiatedClassIDs = new HashSet<int>();
	}

	public static string GetSortAffinity()
	{
		return menu_HeroGrid.s_SortAffinity;
	}

	/// <summary>
	/// Orders owned heroes by rounded power, highest first, then by affinity list position, then by
	/// higher rarity. For example, powers 1200.4 and 1199.6 both round to 1200, so the affinity
	/// decides.
	/// </summary>
	public static int CompareTo(Character c1, Character c2)
	{
		int power1 = Mathf.RoundToInt(c1.displayPower);
		int power2 = Mathf.RoundToInt(c2.displayPower);
		if (power1 != power2)
		{
			return power2.CompareTo(power1);
		}
		int affinityIndex1 = GSCharacter.affinities.IndexOf(c1.affinity);
		int affinityIndex2 = GSCharacter.affinities.IndexOf(c2.affinity);
		if (affinityIndex1 != affinityIndex2)
		{
			return affinityIndex1.CompareTo(affinityIndex2);
		}
		if (c1.rarity != c2.rarity)
		{
			return c2.rarity.CompareTo(c1.rarity);
		}
		return 0;
	}

	/// <summary>
	/// Unowned heroes have no power, so they are ordered by rarity, highest first, then by affinity
	/// list position.
	/// </summary>
	public static int CompareTo(GSCharacter x, GSCharacter y)
	{
		int rarityComparison = y.rarity.CompareTo(x.rarity);
		if (rarityComparison != 0)
		{
			return rarityComparison;
		}
		int affinityIndex1 = GSCharacter.affinities.IndexOf(x.affinity);
		int affinityIndex2 = GSCharacter.affinities.IndexOf(y.affinity);
		return affinityIndex1.CompareTo(affinityIndex2);
	}

	public void ButtonBackToVillage()
	{
		// The flag must be set before CloseMenu, because OnMenuClose reads it to tell a return to
		// the village from opening a hero.
		this.m_BackToVillage = true;
		this.CloseMenu();
	}

	public override void OnMenuClose()
	{
		// The collection menu is closed and the filter cleared only when leaving for the village.
		// Opening a hero keeps the filter for when the grid returns.
		if (this.m_BackToVillage)
		{
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
			menu_HeroGrid.s_SortAffinity = string.Empty;
		}
	}

	public void UnlockedUnitSelected(Character c)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_HERO);
		// Clearing the flag keeps this close from counting as a return to the village. The grid
		// itself is closed inside the callback once the collections menu has opened.
		this.m_BackToVillage = false;
		VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, delegate(menu_HeroCollections menu)
		{
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
			menu.Setup(true, c.unitID);
		});
	}

	public void LockedUnitSelected(GSCharacter staticCharacter)
	{
		// Builds a temporary Character with fixed default arguments from the static data, so a
		// locked hero can use the same info menu.
		Character character = Character.FromCharacter(staticCharacter, 0, 0, -1, null, null, -1f, BattleInitChar.BossType.NotBoss, 0);
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.Setup(character, false);
		});
	}

	private void Awake()
	{
		if (this.m_TutorialGlow != null)
		{
			this.m_TutorialGlow.SetActive(IntroTutorialManager.isTutorial);
		}
	}

	protected override void OnEnable()
	{
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
	}

	public void Setup()
	{
		this.m_NewHeroWindow.CheckIfMenuShouldOpen();
		this.UpdateCountText();
		// Passing the stored static affinity reapplies the filter the player last picked.
		this.FillHeroBox(menu_HeroGrid.s_SortAffinity);
		Singleton<LoadingManager>.Instance.HideSmallLoad(null);
		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Collection Grid", null);
	}

	private void Update()
	{
		// Runs every frame until the asset is ready. The handle is requested only once, and
		// because the state is static, the loaded environment is shared across grid instances. If
		// the property name is empty, nothing loads and the check repeats.
		if (!menu_HeroGrid.s_EnvironmentLoaded)
		{
			string environmentName = GSProperties.ByIdAsString("hero collection environment");
			if (!string.IsNullOrEmpty(environmentName) && menu_HeroGrid.s_EnvironmentHandle == null)
			{
				menu_HeroGrid.s_EnvironmentHandle = DMBundleUtil.LoadAssetAsync<GameObject>(environmentName);
			}
			if (menu_HeroGrid.s_EnvironmentObject == null && menu_HeroGrid.s_EnvironmentHandle != null && menu_HeroGrid.s_EnvironmentHandle.IsDone() && menu_HeroGrid.s_EnvironmentHandle.GetAsset() != null)
			{
				menu_HeroGrid.s_EnvironmentLoaded = true;
				menu_HeroCollections.SetEnvironment(menu_HeroGrid.s_EnvironmentHandle.GetAsset());
			}
		}
	}

	public void SortHeroAffinity(string affinity)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		// Picking the affinity that is already active does nothing, so the filter is not rerun for
		// no change.
		if (menu_HeroGrid.s_SortAffinity != affinity)
		{
			menu_HeroGrid.s_SortAffinity = affinity;
			this.FilterHeroBox();
		}
	}

	private void UpdateCountText()
	{
		int count = BlitzHelper.currentUser.units.Count;
		// The second number counts every visible static character, owned or not.
		int visibleCount = GSStaticData<GSCharacter>.data.Values.Where((GSCharacter character) => character.visible).Count<GSCharacter>();
		this.m_TxtHeroCount.text = LocUtil.Localize("TXT_SCRIPTS_HeroGrid_NumUnlocked", new object[]
		{
			count,
			visibleCount
		});
	}

	private void FilterHeroBox()
	{
		this.m_ScrollBox.ApplyFilter(new Func<ScrollBox2DataSource, bool>(this.CharacterIsVisible));
	}

	private void FillHeroBox(string affinity)
	{
		// CharacterIsVisible reads the static affinity, so it must be stored before the filter
		// runs.
		menu_HeroGrid.s_SortAffinity = affinity;
		List<Character> ownedCharacters = new List<Character>(BlitzHelper.currentUser.units.Values);
		ownedCharacters.Sort(new Comparison<Character>(menu_HeroGrid.CompareTo));
		List<ScrollBox2DataSource> gridItems = new List<ScrollBox2DataSource>();
		foreach (Character character in ownedCharacters)
		{
			HeroGridData heroGridData = this.CreateOwnedCharacter(character);
			if (heroGridData != null)
			{
				gridItems.Add(heroGridData);
			}
		}
		// The owned pass has already filled m_InstantiatedClassIDs, and the lazy enumerator runs
		// only here, so owned classes are left out.
		List<GSCharacter> unownedCharacters = new List<GSCharacter>(this.GetUnownedCharacters());
		unownedCharacters.Sort(new Comparison<GSCharacter>(menu_HeroGrid.CompareTo));
		foreach (GSCharacter staticCharacter in unownedCharacters)
		{
			HeroGridData heroGridData = this.CreateUnownedOrUpcomingCharacter(staticCharacter);
			if (heroGridData != null)
			{
				gridItems.Add(heroGridData);
			}
		}
		IEnumerable<GSCharacter> upcomingCharacters = this.GetUpcomingCharacters();
		// Upcoming heroes are ordered by the numeric value of the heroState set during
		// enumeration. The sort is stable for equal states.
		List<GSCharacter> sortedUpcoming = new List<GSCharacter>(from x in upcomingCharacters
		orderby (int)x.heroState
		select x);
		foreach (GSCharacter staticCharacter in sortedUpcoming)
		{
			HeroGridData heroGridData = this.CreateUnownedOrUpcomingCharacter(staticCharacter);
			if (heroGridData != null)
			{
				gridItems.Add(heroGridData);
			}
		}
		this.FilterHeroBox();
		this.m_ScrollBox.AddItems<ScrollBox2DataSource>(gridItems, this.m_ItemPrefab, false);
	}

	private IEnumerable<GSCharacter> GetUnownedCharacters()
	{
		foreach (GSCharacter character in GSStaticData<GSCharacter>.data.Values)
		{
			if (character.visible && !this.m_InstantiatedClassIDs.Contains(character.classID) && !string.IsNullOrEmpty(character.image))
			{
				// This writes heroState onto the shared static data object itself, and that stored
				// value is what the upcoming sort reads later.
				character.heroState = GSCharacterEvent.CharacterState(character.classID);
				if (character.heroState == HeroState.None)
				{
					yield return character;
				}
			}
		}
		yield break;
	}

	private IEnumerable<GSCharacter> GetUpcomingCharacters()
	{
		foreach (GSCharacter character in GSStaticData<GSCharacter>.data.Values)
		{
			if (character.visible && !this.m_InstantiatedClassIDs.Contains(character.classID) && !string.IsNullOrEmpty(character.image))
			{
				character.heroState = GSCharacterEvent.CharacterState(character.classID);
				if (character.heroState != HeroState.None)
				{
					yield return character;
				}
			}
		}
		yield break;
	}

	private HeroGridData CreateOwnedCharacter(Character character)
	{
		// During the tutorial only classes in availableClasses are shown. A skipped owned class is
		// not recorded, so it can reappear in the unowned pass if it is visible, has an image and
		// has state None.
		if ((IntroTutorialManager.isTutorial && IntroTutorialManager.availableClasses.Contains(character.classID)) || !IntroTutorialManager.isTutorial)
		{
			this.m_InstantiatedClassIDs.Add(character.classID);
			return new HeroGridData(character, new Action<Character>(this.UnlockedUnitSelected));
		}
		return null;
	}

	private HeroGridData CreateUnownedOrUpcomingCharacter(GSCharacter character)
	{
		// Recording the class ID keeps a later pass from adding the same class again.
		this.m_InstantiatedClassIDs.Add(character.classID);
		return new HeroGridData(character, new Action<GSCharacter>(this.LockedUnitSelected));
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(false);
			// Hides the bottom bar and shows the top bar with this menu's fixed set of flags.
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, true, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}
	}

	private bool CharacterIsVisible(ScrollBox2DataSource dataSource)
	{
		HeroGridData heroGridData = dataSource as HeroGridData;
		// Any source that is not HeroGridData is hidden. Otherwise a source shows when no filter
		// is set, or when the owned or static character's affinity matches the filter.
		return heroGridData != null && (string.IsNullOrEmpty(menu_HeroGrid.s_SortAffinity) || (heroGridData.Character != null && heroGridData.Character.affinity == menu_HeroGrid.s_SortAffinity) || (heroGridData.StaticCharacter != null && heroGridData.StaticCharacter.affinity == menu_HeroGrid.s_SortAffinity));
	}
}
