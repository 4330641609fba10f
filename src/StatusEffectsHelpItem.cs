/*
 * A Unity component whose Start and Update bodies are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectsHelpItem : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
