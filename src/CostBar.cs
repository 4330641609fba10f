using UnityEngine;

/// <summary>
/// The cost bar shown on a battle team panel.
/// </summary>
public class CostBar : MonoBehaviour
{
}
