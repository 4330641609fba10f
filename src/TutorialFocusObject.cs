/*
 * Deactivates its own GameObject on Awake, so it starts hidden until other code turns it on.
 */
using UnityEngine;

public class TutorialFocusObject : MonoBehaviour 
{
    private void Awake()
    {
		gameObject.SetActive(false);
    }
}
