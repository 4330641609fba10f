/*
 * Flickers a light within ±20% of its starting intensity; a base of 1 gives 0.8 to 1.2.
 */
using UnityEngine;

public partial class flickering : MonoBehaviour
{
	private void Start()
	{
		this.intensity = base.GetComponent<Light>().intensity;
	}

	private void Update()
	{
		this.t += Time.deltaTime;
		base.GetComponent<Light>().intensity = this.intensity + Mathf.Sin(this.t * (1f - Mathf.Sin(this.t * 25f)) * 5f) * this.intensity / 5f;
	}
}
