using UnityEngine;

public class FindMatchManager : MonoBehaviour {
    /// <summary>
    /// Start and Update have empty bodies and do nothing.
    /// </summary>
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
