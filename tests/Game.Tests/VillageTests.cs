using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using MenuType = VillageManager.MenuType;

[Collection("game")]
public class VillageTests
{
    readonly GameRun game;

    public VillageTests(GameRun game)
    {
        this.game = game;
    }

    // Each menu type opened from the village the way the game opens it (a menu that needs its setup through the
    // button or event that opens it, the others as ButtonMap opens the map) and closed again: nothing is logged
    // as an exception and the village is still there.
    [Fact]
    public void Each_menu_type_opens_and_closes_from_the_village()
    {
        Assert.True(game.ToVillage());
        var village = VillageManager.Instance;
        var cannotOpen = new[]
        {
            MenuType.None, MenuType.Menu_None, MenuType.NONE, // no menu: the queue's and callers' "nothing"
            MenuType.menu_GuildHub, // opened only by menu_EventRaid.SingleTeam.cs, a copy left out of the build
            MenuType.Menu_TieredGacha, // nothing opens it (the tiered gacha opens as Menu_EventTieredGacha)
            MenuType.Menu_EventNews, // its menu_News is another version's class, left out of the build
            MenuType.Menu_EventChallenge, // no challenge event in the shipped schedule, so the events bundle holds no such menu
        };
        var open = new Dictionary<MenuType, Action>
        {
            [MenuType.Menu_HeroCollection] = () => { village.ButtonHeroCollection(); game.RunUntil(() => false, 1); UnityEngine.Object.FindObjectOfType<listItem_Character>().Tapped(); },
            [MenuType.Menu_EventArenaChallenge] = () => ArenaChallengeEvent.currentEvent.BadgeClicked(),
            [MenuType.Menu_EventBounty] = () => BountyEvent.currentEvent.BadgeClicked(),
            [MenuType.Menu_EventProgression] = () => menu_EventProgression.OpenMenu(ProgressionEvent.currentEvent),
            [MenuType.Menu_EventRaid] = () => menu_EventRaid.OpenMenu(RaidEvent.currentEvent),
            [MenuType.Menu_EventTournament] = () => menu_EventTournament.OpenMenu(TournamentEvent.currentEvent),
            [MenuType.Menu_EventRaidTeamSelect] = () =>
            {
                menu_EventRaid.OpenMenu(RaidEvent.currentEvent);
                game.RunUntil(() => false, 1);
                var raid = VillageManager.TryGetMenu<menu_EventRaid>().transform;
                if (!GameRun.Press(raid, "m_MainPhaseEditTeamButton")) GameRun.Press(raid, "m_PrePhaseActionButton");
            },
        };
        var errors = new List<string>();
        string current = null;
        Application.LogCallback log = (text, stack, type) =>
        {
            if (type == LogType.Exception)
                errors.Add(current + ": " + text + " " + stack.Split('\n').FirstOrDefault());
        };
        Application.logMessageReceived += log;
        try
        {
            foreach (MenuType type in VillageManager.ALL_MENU_TYPES.Except(cannotOpen))
            {
                current = type.ToString();
                if (open.TryGetValue(type, out var opener)) opener(); else village.OpenMenu(type);
                if (!game.RunUntil(() => village.IsMenuOpen(type), 5)) errors.Add(current + ": not open");
                // Closed as its own back button does (GameMenu.CloseMenu: the close animation, then the village closes it).
                village.GetMenu(type)?.CloseMenu();
                if (!game.RunUntil(() => !village.IsMenuOpen(type), 5)) errors.Add(current + ": not closed");
                if (!game.InVillage()) errors.Add(current + ": village gone");
                village.CloseAllMenus();
                game.RunUntil(() => false, 0.5);
            }
        }
        finally { Application.logMessageReceived -= log; }
        Assert.Empty(errors);
    }
}
