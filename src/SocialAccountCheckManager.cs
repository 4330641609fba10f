using UnityEngine;
using UnityEngine.SceneManagement;

// The SocialAccountCheck scene, which StartSceneManager loads before the login: tries the platform's
// sign-in once, then goes back to the start scene.
public class SocialAccountCheckManager : MonoBehaviour
{
    private void Start()
    {
        SocialManager.Instance.Authenticate(() => SceneManager.LoadScene("StartScene"));
    }
}
