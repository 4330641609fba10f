/*
 * Destroys its game object ttl seconds after Start, using a coroutine.
 */
using System.Collections;
using UnityEngine;

public partial class DelayedDestroy : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(killAfterTTL());
    }

    private IEnumerator killAfterTTL()
    {
        yield return new WaitForSeconds(ttl);
        Destroy(this.gameObject);
    }
}
