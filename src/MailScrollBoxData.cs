/*
 * Wraps a Mail as a ScrollBox2 row, fixing its row size at construction by whether the mail
 * includes items, and naming listItem_Mail as its view.
 */
using System;
using UnityEngine;
using Core;

public class MailScrollBoxData : ScrollBox2DataSource, ScrollBox2SizeOverride
{
	public Mail MailItem { get; private set; }
	public Vector2 Size { get; private set; }
	
	public MailScrollBoxData(Mail mailItem, Vector2 sizeWithItems, Vector2 sizeWithoutItems)
	{
		this.MailItem = mailItem;
		this.Size = mailItem.IncludesItems() ? sizeWithItems : sizeWithoutItems;
	}

	public Type ListItemType()
	{
		return typeof(listItem_Mail);
	}	
}
