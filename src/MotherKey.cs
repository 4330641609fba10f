using UnityEngine;

// The player's summon key shown on the village screen; VillageManager puts a SummonKeyNotifier on it.
public class MotherKey : MonoBehaviour
{
}
