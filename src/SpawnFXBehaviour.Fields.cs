using UnityEngine;

// An effect spawned at this object (plus an offset) after a delay, or at once when the delay is
// below zero.
public partial class SpawnFXBehaviour
{
    public GameObject m_FXPrefab;
    public Vector3 m_Offset;
    public float m_DelayTimer;

    private float m_Time;
}
