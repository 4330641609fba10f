/*
 * Carries one character into a scroll list row, which listItem_DevTalent displays.
 */
using System;

public class DevTalentScrollBox2DataSource : ScrollBox2DataSource
{
	public Character Chara { get; private set; }

	public DevTalentScrollBox2DataSource(Character chara)
	{
		Chara = chara;
	}

	public Type ListItemType()
	{
		return typeof(listItem_DevTalent);
	}
}
