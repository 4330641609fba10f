/*
 * Effect component that destroys its own GameObject ttl seconds after Start. Its public fields
 * tell ACOverride and LoopAddonOnBattleChar where to attach it, when to spawn it and whether to
 * mirror it.
 */
using UnityEngine;
using System.Collections;


public class ActionBasicAddon : MonoBehaviour {
	public float ttl = 10f;

	public enum CastOn
	{
		Character,
		Target
	};
	public CastOn castOn;

	public string attachTo = string.Empty;

	public float startDelay;
	public bool flipIfCharFlipped;
	public bool inheritLayer;

	private ParticleSystem ps;

    void Start () {
        StartCoroutine(killAfterTTL());
		ps = this.GetComponent<ParticleSystem> ();
	}

	public void startParticleSystem(){


	}

	private IEnumerator killAfterTTL()
    {
        yield return new WaitForSeconds(ttl);
        Destroy(gameObject);
    }
}
