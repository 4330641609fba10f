/*
 * Pairs one Character with the callback to run when its list entry's button is clicked, and names
 * listItem_ShareableUnit as that entry's item type.
 */
using System;

public class ShareableUnitDataSource : ScrollBox2DataSource
{
    public ShareableUnitDataSource(Character unit, Action<Character> onButtonClicked)
    {
        Unit = unit;
        OnButtonClicked = onButtonClicked;
    }

    public Character Unit { get; private set; }
    public Action<Character> OnButtonClicked { get; private set; }

    public Type ListItemType()
    {
        return typeof(listItem_ShareableUnit);
    }
}
