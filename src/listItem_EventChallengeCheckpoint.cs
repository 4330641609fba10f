/*
 * Configures one challenge-event checkpoint row from a battle entry and the player's progress, and
 * forwards taps to the callback passed to Setup. Setup checks the battle exists, picks a hero or
 * hero-piece reward, resolves its character, then sets the checkmark, collect-ready background and
 * reward icon. Each failed lookup logs a warning and returns early, leaving the visuals as they
 * were.
 */
using System.Linq;
using UnityEngine;



using Core;

public partial class listItem_EventChallengeCheckpoint : MonoBehaviour
{
    private const int ItemCategoryHero = 3;
    private const int ItemCategoryHeroPiece = 11;

    /// <summary>
    /// Sets up this list item
    /// </summary>
    public void Setup(ChallengeEventProgress progress, GSChallengeEventBattle challengeBattle, System.Action<listItem_EventChallengeCheckpoint> onTapped)
    {
        this.challengeBattle = challengeBattle;
        // The callback is stored before any early return, so Tapped still reports taps even when
        // setup stops partway.
        this.onTapped = onTapped;

        if (!DB.BattleDB.GetAllBattles().ContainsKey(challengeBattle.battleID))
        {
            Debug.LogWarning("The challenge battle is trying to use battleID " + challengeBattle.battleID + ", but no battle with that id was found");
            return;
        }

        DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetAllBattles()[challengeBattle.battleID];

        // Items in other categories are skipped; if several qualify, the first in flattened order
        // is used.
        rewardItem = DB.CraftingDB.FlattenItem(challengeBattle.rewardItemID).FirstOrDefault(x => x.category == ItemCategoryHero ||
            x.category == ItemCategoryHeroPiece);
        if (rewardItem == null)
        {
            Debug.LogWarning(string.Concat("Couldn't find a hero (piece) reward for challenge event battle \"",
                challengeBattle.id, "\", itemID ", challengeBattle.rewardItemID));
            return;
        }

        // Hero items resolve through the val1 of their first attribute as a class ID; hero pieces
        // use their own item ID as a token ID.
        staticCharacter = rewardItem.category == ItemCategoryHero ?
            GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(rewardItem.ID).FirstOrDefault().val1) : GSCharacter.ByTokenID(rewardItem.ID);
        if (staticCharacter == null)
        {
            Debug.LogWarning("Couldn't find the character information related to itemID " + rewardItem.ID);
            return;
        }

        beaten = progress.IsCompleted(challengeBattle.id);
        collected = progress.IsCollected(challengeBattle.id);

        // Beaten and collected shows only the checkmark; beaten but uncollected shows the
        // background and the reward icon; unbeaten and uncollected shows only the icon.
        checkmark.SetActive(beaten && collected);
        collectReadyBackground.SetActive(beaten && !collected);
        if (!collected)
        {
            reward.SetSprite((rewardItem.category == ItemCategoryHero ? "Ico_Hero_" : "Ico_Token_") + staticCharacter.rarity);
        }
        reward.gameObject.SetActive(!collected);
    }

    /// <summary>
    /// Called when this list item has been tapped
    /// </summary>
    public void Tapped()
    {
        if (onTapped != null)
        {
            onTapped(this);
        }
    }
}
