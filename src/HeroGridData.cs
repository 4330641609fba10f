/*
 * Holds one scroll box entry, either a live Character or a static GSCharacter, each with its own
 * tap callback, and names listItem_Character as its item type.
 */
using System;

public class HeroGridData : ScrollBox2DataSource
{
	public HeroGridData( Character character, Action<Character> onTap )
	{
		Character = character;
		OnCharacterTapped = onTap; 
	}

	/// <summary>
	/// Leaves Character and OnCharacterTapped null.
	/// </summary>
	public HeroGridData( GSCharacter staticCharacter, Action<GSCharacter> onTap )
	{
		StaticCharacter = staticCharacter;
		OnStaticCharacterTapped = onTap; 		
	}

	public Type ListItemType() { return typeof( listItem_Character ); }

	public Character Character { get; private set; }
	public Action<Character> OnCharacterTapped { get; private set; }

	public GSCharacter StaticCharacter { get; private set; }
	public Action<GSCharacter> OnStaticCharacterTapped { get; private set; }
}
