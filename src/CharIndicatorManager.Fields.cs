using System.Collections.Generic;
using UnityEngine;

// The rings under the characters: the prefab they are made from, the ring of the character whose
// turn it is and the rings of the possible targets.
public partial class CharIndicatorManager
{
    public GameObject indicatorPrefab;

    private GameObject turnIndicator;
    private List<GameObject> targetIndicators = new List<GameObject>();
}
