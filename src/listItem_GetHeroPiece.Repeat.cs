using UnityEngine;

/// <summary>
/// MonoBehaviour whose Start and Update are empty, so it adds no behaviour.
/// </summary>
public class listItem_GetHeroPiece : MonoBehaviour
{
    void Start()
    {
	}

    void Update()
    {
	}
}
