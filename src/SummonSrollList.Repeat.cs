/*
 * Component whose Start and Update methods are empty, so it does nothing at runtime.
 */
using UnityEngine;
using DG.Tweening;
using Core;
using UnityEngine.UI;

public class SummonSrollList : MonoBehaviour
{
    void Start()
    {
    }

    // ------------------------------------------------------------------------
    void Update()
    {
    }
}
