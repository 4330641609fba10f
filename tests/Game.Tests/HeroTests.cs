using System.Linq;
using Xunit;

[Collection("game")]
public class HeroTests
{
    readonly GameRun game;

    public HeroTests(GameRun game)
    {
        this.game = game;
    }

    // From the village's hero button to a hero's profile: an experience potion used on the hero is
    // taken by the server, the hero's experience kept there, and the profile shows the level it reaches;
    // with none left, the potion's row reads x0.
    [Fact]
    public void An_experience_potion_levels_the_hero_up()
    {
        Assert.True(game.ToVillage());
        VillageManager.Instance.ButtonHeroCollection();
        Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<listItem_Character>() != null, 10));
        UnityEngine.Object.FindObjectOfType<listItem_Character>().Tapped();
        menu_HeroCollections menu = null;
        Assert.True(game.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<menu_HeroCollections>()) != null && menu.m_SelectedUnit.unitID > 0, 10));

        Character hero = menu.m_SelectedUnit;
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        int exp = player.units[hero.unitID].exp;
        int level = GSLevelExperience.levelFromExperience(hero.rarity, exp + 100);
        int potions = player.items[5001], held = BlitzHelper.currentUser.items[5001];
        menu.ButtonTemp_Exp();
        Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<listItem_ExpCrystal>() != null, 10));
        UnityEngine.Object.FindObjectOfType<listItem_ExpCrystal>().ButtonPressed();

        Assert.True(game.RunUntil(() => player.units[hero.unitID].exp == exp + 100 && menu.txtLvl.text.EndsWith(" " + level), 20));
        Assert.Equal(potions - 1, player.items[5001]);
        Assert.True(game.RunUntil(() => BlitzHelper.currentUser.items[5001] == held - 1, 5));
        Assert.Equal(level, BlitzHelper.currentUser.units[hero.unitID].level);
        // With none left (the server's and the game's count at none, as when all are used), the list's row reads x0.
        player.items[5001] = BlitzHelper.currentUser.items[5001] = 0;
        menu.ButtonTemp_Exp();
        Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<listItem_ExpCrystal>().Length == 1, 5));
        Assert.Equal("x0", UnityEngine.Object.FindObjectOfType<listItem_ExpCrystal>().m_TxtQuantity.text);

        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
        Assert.True(game.RunUntil(() => !VillageManager.Instance.IsAnyMenuOpen(), 10));
    }

    // The hero menu's states as its callers number them: a pet preview of the bottom bar opens the
    // pets (state 5), the talent tab the talents (state 6).
    [Fact]
    public void The_pet_preview_opens_the_pets_and_the_talent_tab_the_talents()
    {
        Assert.True(game.ToVillage());
        VillageManager.Instance.ButtonHeroCollection();
        Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<listItem_Character>() != null, 10));
        UnityEngine.Object.FindObjectOfType<listItem_Character>().Tapped();
        menu_HeroCollections menu = null;
        Assert.True(game.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<menu_HeroCollections>()) != null && menu.m_SelectedUnit.unitID > 0, 10));
        // The talent tab opens for a hero whose affinity has a talent tree.
        menu.HeroSelected(BlitzHelper.currentUser.units.Values.First(u => GSTalentPreset.GetTalentTree(u.affinity) != null));

        Assert.True(GameRun.Press(menu.m_BottomBar.transform, "m_Button"));
        Assert.True(game.RunUntil(() => menu.m_submenu_Pets.gameObject.activeSelf, 5));
        Assert.False(menu.m_SubMenuTalents.gameObject.activeSelf);

        menu.m_TalentTab.OnClicked();
        Assert.True(menu.m_SubMenuTalents.gameObject.activeSelf);
        Assert.False(menu.m_submenu_Pets.gameObject.activeSelf);

        // Then a hero whose affinity has none (the data's hero 3, Dark, made as the game makes a hero of its class: the new
        // player's heroes all have trees): the tab leaves the talents shut. The owned hero is selected again before closing.
        Character owned = menu.m_SelectedUnit;
        GSCharacter treeless = GSCharacter.ByClassID(3);
        Assert.Null(GSTalentPreset.GetTalentTree(treeless.affinity));
        menu.HeroSelected(Character.FromCharacter(treeless, rank: 1));
        Assert.False(menu.m_SubMenuTalents.gameObject.activeSelf);
        menu.m_TalentTab.OnClicked();
        Assert.False(menu.m_SubMenuTalents.gameObject.activeSelf);
        if (Tooltip.Exists())
            Tooltip.Get().CloseTooltip();
        menu.HeroSelected(owned);
        VillageManager.Instance.CloseAllMenus();
    }

    // A gear slot of a hero whose rarity has no gear in the data (the data's hero 3, rarity 2, made as the game makes a
    // hero of its class): its info opens at level 0 with neither a current nor a next upgrade and shows the max level.
    [Fact]
    public void A_gear_slot_with_no_upgrade_shows_its_info()
    {
        Assert.True(game.ToVillage());
        VillageManager.Instance.ButtonHeroCollection();
        Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<listItem_Character>() != null, 10));
        UnityEngine.Object.FindObjectOfType<listItem_Character>().Tapped();
        menu_HeroCollections menu = null;
        Assert.True(game.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<menu_HeroCollections>()) != null && menu.m_SelectedUnit.unitID > 0, 10));
        Character owned = menu.m_SelectedUnit;
        menu.HeroSelected(Character.FromCharacter(GSCharacter.ByClassID(3), rank: 1));
        menu.SetMenuState(3);
        menu.m_SubMenuHeroGear.OnGearClicked(1);
        var texts = menu.m_SubMenuHeroGear.GetComponentsInChildren<UnityEngine.UI.Text>();
        Assert.EndsWith("0/0", texts.First(t => t.name == "m_LevelText").text);
        Assert.Contains(texts, t => t.name == "m_MaxLevelText");
        menu.HeroSelected(owned);
        VillageManager.Instance.CloseAllMenus();
    }
}
