/*
 * A MonoBehaviour whose Start and Update bodies are empty.
 */
using UnityEngine;

public class SummonSrollList : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
