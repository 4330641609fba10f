/*
 * Guild rank static data record whose only own field is a name.
 */
using UnityEngine;

[System.Serializable]
public class GSGuildRanks : GSStaticData<GSGuildRanks> {
	#region Public Fields

	public string name;

	#endregion
}
