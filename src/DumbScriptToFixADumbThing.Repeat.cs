/*
 * Each time the object is enabled, turns its first child Canvas off and straight back on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DumbScriptToFixADumbThing : MonoBehaviour {
    void OnEnable()
    {
        base.GetComponentInChildren<Canvas>().enabled = false;
        base.GetComponentInChildren<Canvas>().enabled = true;
    }
}
