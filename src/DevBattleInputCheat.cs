/*
 * A Unity component whose per-frame Update runs no code.
 */
using UnityEngine;

public class DevBattleInputCheat : MonoBehaviour
{
    void Update()
    {
        
    }
}
