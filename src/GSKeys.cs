/*
 * Declares a static data row with a numeric ID, name and description.
 */
using UnityEngine;

using Newtonsoft.Json;

using UnityExtensions;


[System.Serializable]
public class GSKeys : GSStaticData<GSKeys> {
	
	public int ID;
	
	public string name;
	public string description;
}
