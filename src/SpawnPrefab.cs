/*
 * Instantiates prefab as an active child at offset with the given local scale. Start spawns it
 * only when shouldSpawnAfterDelay is set, after spawnDelay; otherwise Spawn must be called from
 * elsewhere.
 */
using UnityEngine;
using System.Collections;

public class SpawnPrefab : MonoBehaviour {
    public GameObject prefab;
    public Vector3 offset = Vector3.zero;
    public Vector3 scale = Vector3.one;

    public bool shouldSpawnAfterDelay = false;
    public float spawnDelay = 0;

	// Use this for initialization
	void Start () {
        if(shouldSpawnAfterDelay)
        {
            StartCoroutine(SpawnAfterDelay());
        }
	}

    IEnumerator SpawnAfterDelay()
    {
        yield return new WaitForSeconds(spawnDelay);

        Spawn();
    }

    public void Spawn()
    {
        if(prefab == null)
        {
            return;
        }

        var go = Instantiate(prefab);
        go.transform.SetParent(transform);
        // Set after parenting, so they are relative to this transform.
        go.transform.localPosition = offset;
        go.transform.localScale = scale;
        // Prefabs saved inactive still appear.
        go.SetActive(true);
    }
}
