/*
 * Holds an item and a dark-row flag for one scroll list row, which listItem_DevItem displays.
 */
using System;

public class DevItemScrollBox2DataSource : ScrollBox2DataSource
{
	public GSItem Item { get; private set; }

	public bool Dark { get; private set; }

	public DevItemScrollBox2DataSource(GSItem item, bool dark)
	{
		Item = item;
		Dark = dark;
	}

	public Type ListItemType()
	{
		return typeof(listItem_DevItem);
	}
}
