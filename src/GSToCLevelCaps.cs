/*
 * Static-data row holding a level cap. After editor fill, each row builds its levelID, for example
 * "level 5" for level 5. The full set is then checked for an entry under every rarity name and for
 * level IDs known to GSLevelExperience.
 */
using UnityEngine;

[System.Serializable]
public class GSToCLevelCaps : GSStaticData< GSToCLevelCaps >
{
	public int level;

	public string levelID;

	public GSToCLevelCaps()
	{
	}

	public override void PostEditorFill()
	{
		levelID = "level " + level;
	}

	public override void PostEditorFillComplete()
	{

		foreach ( string rarityName in GSCharacter.rarityNames.Values )
		{
			if ( !data.ContainsKey( rarityName ) )
			{
				Debug.LogError( "GSToCLevelCaps: No level cap for rarity " + rarityName );
			}
		}
		foreach ( GSToCLevelCaps toC in data.Values)
		{
			if ( GSStaticData< GSLevelExperience >.ByID( toC.levelID ) == null)
			{
				Debug.LogError( "GSToCLevelCaps: Invalid level " + toC.levelID );
			}
		}

	}
}
