/*
 * A static data row that names the controller used for a boss intro.
 */
using UnityEngine;
using Core;



[System.Serializable]
public class GSBossIntro : GSStaticData<GSBossIntro>
{
	public				string				introController			= Str.EMPTY;
}
