using UnityEngine;

// The developer's battle tester scene: its menu and the loading manager it makes.
public partial class BattleTesterSceneManager
{
	public GameObject loadingManagerPrefab;
	public menu_BattleTester battleTester;
}
