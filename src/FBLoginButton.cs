using UnityEngine;

// The village's Facebook sign-in button, held by VillageManager's m_ButtonFacebook.
public class FBLoginButton : MonoBehaviour
{
}
