/*
 * Builds a server list entry from a Resources prefab, storing the server's name, address, asset
 * and JSON locations and analytics address on the new instance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stand alone input script for changing the Blitz Endpoint in a build.
/// </summary>
public partial class listItem_ServerChoice : MonoBehaviour {

	public static listItem_ServerChoice Instantiate(string serverName, string serverAddress,
		string assetLoc, string jsonLoc, string analyticsServer)
	{
		// The Resources path must match the prefab location; otherwise Load returns null and no
		// clone can be made.
		listItem_ServerChoice returnObject = GameObject.Instantiate(Resources.Load<listItem_ServerChoice>("UI/Listitems/listItem_ServerChoice"));
		returnObject.m_ServerName = serverName;
		returnObject.m_ServerAddress = serverAddress;
		returnObject.m_TxtServerName.text = serverName;
		returnObject.m_AssetLoc = assetLoc;
		returnObject.m_JsonLoc = jsonLoc;
		returnObject.m_AnalyticsAddress = analyticsServer;
		return returnObject;
	}

	public void ButtonSelected(){
	}
}
