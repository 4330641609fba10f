using UnityEngine.SceneManagement;
using UnityEngine;


public static class KillApplication
{
    /// <summary>
    /// Kill the applicaton.
    /// </summary>
    public static void Kill()
    {
        // This has no effect in the Unity editor.
        Application.Quit();
    }

}
