/*
 * Destroys its game object ttl seconds after Start, and caches its ParticleSystem component, which
 * may be null.
 */
using System.Collections;
using UnityEngine;

public partial class ActionBasicAddon : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(killAfterTTL());
        ps = GetComponent<ParticleSystem>();
    }

    public void startParticleSystem()
    {
    }

    private IEnumerator killAfterTTL()
    {
        yield return new WaitForSeconds(this.ttl);
        Destroy(this.gameObject);
    }
}
