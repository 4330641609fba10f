/*
 * A MonoBehaviour whose Start and Update are both empty.
 */
using UnityEngine;

public class SummonStone : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
