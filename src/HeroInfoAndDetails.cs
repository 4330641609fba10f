using UnityEngine;

/// <summary>
/// The village panel that holds a hero's info and details windows.
/// </summary>
public class HeroInfoAndDetails : MonoBehaviour
{
}
