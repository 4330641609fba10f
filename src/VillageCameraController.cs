/*
 * Component that declares no fields, methods or behavior of its own.
 */
using UnityEngine;

public class VillageCameraController : MonoBehaviour
{
}
