using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class SummonTests
{
    readonly GameRun game;

    public SummonTests(GameRun game)
    {
        this.game = game;
    }

    // The summoner spends a held key for a hero of the key's group (a held hero comes as its tokens),
    // shows it in the result and keeps it on both sides; once the keys are gone a key opens the
    // out-of-keys menu.
    [Fact]
    public void A_key_summons_a_hero_and_no_key_opens_out_of_keys()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.userID);
        int keys = player.items[8001];
        Assert.True(keys > 0);

        VillageManager.Instance.ButtonSummoner();
        var menu = VillageManager.Instance.GetMenu<menu_HeroSummoner>();
        Assert.True(game.RunUntil(() => menu.isActiveAndEnabled && Key(menu) != null, 10));
        StandIn.MoveMouse(500, 500); // the key dropped away from the key list, on the portal

        for (; keys > 0; keys--)
        {
            int units = player.units.Count;
            int tokens = player.items.Where(i => i.Key >= 7001 && i.Key <= 7003).Sum(i => i.Value);
            Key(menu).ToggleState();
            Assert.True(game.RunUntil(() => menu.m_SummonResultMenu.isActiveAndEnabled && !menu.m_SummonResultMenu.m_SummonPortal.IsSummoning(), 30));

            Assert.Equal(keys - 1, player.items[8001]);
            Assert.Equal(keys - 1, BlitzHelper.currentUser.items[8001]);
            Assert.True(player.units.Count == units + 1 || player.items.Where(i => i.Key >= 7001 && i.Key <= 7003).Sum(i => i.Value) > tokens);
            Assert.Equal(player.units.Keys.OrderBy(k => k), BlitzHelper.currentUser.units.Keys.OrderBy(k => k));
            string shown = menu.m_SummonResultMenu.m_TxtName.text;
            Assert.Contains(BlitzHelper.currentUser.units.Values, u => u.localizedDisplayName.ToUpper() == shown);
            menu.m_SummonResultMenu.CloseMenu();
            game.RunUntil(() => false, 0.5);
        }

        Key(menu).ToggleState();
        Assert.True(game.RunUntil(() => menu.m_OutOfKeysMenu.isActiveAndEnabled, 5));
        menu.CloseMenu();
        Assert.True(game.RunUntil(() => !menu.isActiveAndEnabled, 5));
        StandIn.MoveMouse(0, 0);
    }

    static expandListItem_SummonKey Key(menu_HeroSummoner menu) =>
        menu.m_KeyList.GetComponentsInChildren<expandListItem_SummonKey>().FirstOrDefault(k => k.GetFirstItem() != null && k.GetFirstItem().ID == 8001);
}
