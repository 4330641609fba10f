using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The developer tools from the village: the dev items menu (opened as its dev button does) adds an item by id
// with dev.addItem, on the server and in the game.
[Collection("game")]
public class DevTests
{
    readonly GameRun game;

    public DevTests(GameRun game)
    {
        this.game = game;
    }

    [Fact]
    public void The_dev_items_menu_adds_the_item_typed_in()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        int before = player.items.TryGetValue(5001, out int n) ? n : 0;

        menu_DevItemsAndCurrency menu = Object.FindObjectOfType<MenuManager>().GetComponentsInChildren<menu_DevItemsAndCurrency>(true).Single();
        menu.OpenMenu();
        game.RunUntil(() => false, 0.5);
        Input(menu, "m_ItemIdInput").text = "5001";
        Input(menu, "m_ItemQuantityInput").text = "4";
        Assert.True(GameRun.Press(menu.transform, "m_AddItemButton"));

        Assert.True(game.RunUntil(() => player.items.TryGetValue(5001, out int now) && now == before + 4, 10));
        Assert.True(game.RunUntil(() => BlitzHelper.currentUser.items[5001] == before + 4, 5));
        menu.CloseMenu();
        Assert.True(game.RunUntil(() => !menu.gameObject.activeSelf, 5));
    }

    static InputField Input(Component under, string name) => under.GetComponentsInChildren<InputField>().Single(i => i.gameObject.name == name);
}
