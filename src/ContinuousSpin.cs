/*
 * Spins the object every frame about its local rotationAxis, at rotationSpeed degrees per second.
 */
using UnityEngine;

public partial class ContinuousSpin : MonoBehaviour
{
    private void Update()
    {
        transform.localRotation = transform.localRotation * Quaternion.AngleAxis(rotationSpeed * Time.deltaTime, rotationAxis.normalized);
    }
}
