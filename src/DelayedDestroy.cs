/*
 * Destroys its own GameObject ttl seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class DelayedDestroy : MonoBehaviour {
	public float ttl = 1f;

	void Start () {
		StartCoroutine(killAfterTTL());
	}

	private IEnumerator killAfterTTL()
	{
		yield return new WaitForSeconds(ttl);
		Destroy(gameObject);
	}
}
