using UnityEngine;

// A projectile's flight (from where to where, how high an arc, how long) and what happens when it
// lands: objects destroyed, particles stopped, and how long it stays before it is removed.
public partial class ActionProjectile
{
    public GameObject[] destroyOnImpact = new GameObject[0];
    public ParticleSystem[] stopParticlesOnImpact = new ParticleSystem[0];
    public float ttlAfterImpact;

    private Vector3 startPosition;
    private Vector3 endPosition;
    private float projectileArc;
    private float travelTime;
    private float timer;
}
