using UnityEngine;
/// <summary>
/// Component with empty lifecycle methods; attaching it has no effect.
/// </summary>
public class FindMatchManager : MonoBehaviour
{
    
    // Use this for initialization
    void Start() {
    }
    
    // Update is called once per frame
    void Update() {
    }
}
