/*
 * Waits one Update after Start, then loads the scene named "real_start_scene" and destroys its own
 * GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class StartSceneReloadHelper : MonoBehaviour
{
	// ***************************************************** //
	private void Start()
	{
		countdown = 1;
	}

	// ***************************************************** //
	private void Update()
	{
		// must trigger in Update or FixedUpdate
		if (countdown > 0)
		{
			// Because countdown starts at 1, the load happens on the first Update.
			countdown--;
			if (countdown == 0)
			{
				SceneManager.LoadScene("real_start_scene");
				Destroy(gameObject);
			}
		}
	}
}
