using UnityEngine;

public partial class TestActionSceneManager : MonoBehaviour {
	// Use this for initialization
	void Start () {
        // The scene may run without an action assigned; then nothing starts.
        if (ac != null)
        {
            ac.startAction();
        }
    }	
}
