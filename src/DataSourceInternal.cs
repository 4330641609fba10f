using UnityEngine;

/// <summary>
/// The scroll box's wrapper around one row: the caller's data, its place in the content box (null
/// while filtered out), the list item showing it while visible, and its drop-in animation state.
/// </summary>
internal class DataSourceInternal
{
    public ScrollBox2DataSource externalData;
    public ScrollBox2SizeOverride sizeOverride;
    public Vector2? position;
    public ListItemInternal listItem;
    public float timeAdded;
    public bool animated;

    public void CleanUp()
    {
        // The list item goes back to the pool hidden, free for the next row of this data type.
        if (listItem != null)
        {
            listItem.CleanUp();
            listItem = null;
        }
    }
}
