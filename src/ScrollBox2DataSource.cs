using System;

/// <summary>
/// Row data for a ScrollBox2: names the list item component that shows it. The list item type
/// must have a public Setup method taking the data's own type.
/// </summary>
public interface ScrollBox2DataSource
{
    Type ListItemType();
}
