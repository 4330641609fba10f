using UnityEngine;

/// <summary>
/// Empty behaviour; Start and Update hold no logic yet.
/// </summary>
public class SummonStone : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

}
