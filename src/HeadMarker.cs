using UnityEngine;

/// <summary>
/// Has no members; scripts can use it to find the marked object by type.
/// </summary>
public class HeadMarker : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }
}
