using System.Collections.Generic;
using UnityEngine;

// The fields of VillageEffects: the effect prefabs, in the order of EffectType, and the instance.
public partial class VillageEffects
{
    [SerializeField]
    private List<GameObject> m_effectsList = new List<GameObject>();

    private static VillageEffects s_Singleton;
}
