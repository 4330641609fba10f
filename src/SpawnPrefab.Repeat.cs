/*
 * Instantiates prefab as an active child at a local offset and scale, after spawnDelay if
 * shouldSpawnAfterDelay, or when Spawn is called.
 */
using System.Collections;
using UnityEngine;

public partial class SpawnPrefab : MonoBehaviour
{
    private void Start()
    {
        if (shouldSpawnAfterDelay)
        {
            StartCoroutine(SpawnAfterDelay());
        }
    }

    private IEnumerator SpawnAfterDelay()
    {
        yield return new WaitForSeconds(spawnDelay);
        Spawn();
    }

    public void Spawn()
    {
        if (prefab == null)
        {
            return;
        }

        GameObject go = Instantiate(prefab);
        // Local position and scale are set after parenting so they apply relative to this object.
        go.transform.SetParent(transform);
        go.transform.localPosition = offset;
        go.transform.localScale = scale;
        go.SetActive(true);
    }
}
