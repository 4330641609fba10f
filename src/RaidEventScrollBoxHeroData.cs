/*
 * Holds one hero entry's data for a raid event scroll list, set once in the constructor and
 * read-only afterward; ListItemType tells the scroll box to render it with
 * listItem_SelectedRaidEventHero.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaidEventScrollBoxHeroData : ScrollBox2DataSource {

    public Character Character { get; private set; }
    public GSRaidEventPhase.TitanPhase Phase { get; private set; }
    public bool ShowPet { get; private set; }
    public System.Action<Character> OnClick { get; private set; }
    public System.Action<Character> OnHold { get; private set; }

    /// <summary>
    /// The callbacks are stored without null checks, so either may be null.
    /// </summary>
    public RaidEventScrollBoxHeroData(Character character, GSRaidEventPhase.TitanPhase phase, bool showPet, System.Action<Character> onClick, System.Action<Character> onHold) {
        Character = character;
        Phase = phase;
        ShowPet = showPet;
        OnClick = onClick;
        OnHold = onHold;
    }

    public System.Type ListItemType() {
        return typeof(listItem_SelectedRaidEventHero);
    }
}
