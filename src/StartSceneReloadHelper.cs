using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

/**
 * Script to reload start scene into a fresh state, to patch some issues caused by memory management
**/
public partial class StartSceneReloadHelper : MonoBehaviour 
{
    int countdown = 1;

    public StartSceneReloadHelper () {}

    private void Start()
    {
        countdown = 1;
    }

    /// <summary>
    /// With countdown at 1, the reload runs in the first Update after Start, so this object lives
    /// exactly one frame in this scene.
    /// </summary>
    private void Update()
    {
        if (countdown > 0)
        {
            countdown--;

            // Once the counter reaches 0, reload the scene and destroy the object
            if (countdown == 0)
            {
                SceneManager.LoadScene("real_start_scene");
                // LoadScene finishes on a later frame, so destroying here does not cancel the
                // pending load.
                Destroy(this.gameObject);
            }
        }
    }
}
