/*
 * Plain serializable records for an item and for an attribute row that refers to an item by
 * itemID.
 */
using System;

[Serializable]
public class Item
{
	public int ID;
	public int category;
	public int property;
	public int rarity;
	public int level;
	public int val0;
	public string name;
	public string displayName;
	public string description;
	public string displayDescription;
	public string img;
	public string localizedDisplayName;
	public string localizedDisplayDescription;
}

[Serializable]
public class ItemAttribute
{
	public int itemID;
	public int val1;
	public int val2;
	public int val3;
	public string stringValA;

	/// <summary>
	/// Formats every field for logging, listing stringValA before the numeric values.
	/// </summary>
	public override string ToString()
	{
		return string.Format("(itemID : {0}, stringValA : {1}, val1 : {2}, val2 : {3}, val3 : {4})", this.itemID, this.stringValA, this.val1, this.val2, this.val3);
	}
}
