/*
 * The static Instantiate loads the server-choice entry prefab from Resources, creates a copy and
 * fills it with the given name and location strings. Only the name is displayed, through
 * m_TxtServerName.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using VALBEVIK;
using UnityEngine.Purchasing;

public class listItem_ServerChoice : MonoBehaviour {

	public Text m_TxtServerName;

	string m_ServerName;
	string m_ServerAddress;
	string m_AssetLoc;
	string m_JsonLoc;
	string m_AnalyticsAddress;

	public static listItem_ServerChoice Instantiate(string serverName, string serverAddress, string assetLoc, string jsonLoc, string analyticsServer){
		listItem_ServerChoice returnMe = GameObject.Instantiate( (Resources.Load("UI/Listitems/listItem_ServerChoice") as GameObject))
			.GetComponent<listItem_ServerChoice>();
		returnMe.m_ServerName = serverName;
		returnMe.m_ServerAddress = serverAddress;
		returnMe.m_TxtServerName.text = serverName;
		returnMe.m_AssetLoc = assetLoc;
		returnMe.m_JsonLoc = jsonLoc;
		returnMe.m_AnalyticsAddress = analyticsServer;
		return returnMe;
	}

	public void ButtonSelected(){

	}
}
