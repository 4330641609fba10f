/*
 * On wake, loads StartScene until the start scene has run, afterwards LoginScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConnectionSceneManager : MonoBehaviour {
	private void Awake() {
		if(!BlitzHelper.startSceneRan) {
			SceneManager.LoadScene("StartScene");
		}
		else {
			SceneManager.LoadScene("LoginScene");
		}
	}
}
