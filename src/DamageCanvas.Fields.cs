using UnityEngine;
using System.Collections;
using DG.Tweening;

// The damage number's animation: it moves by an offset while its text fades out, then
// Start destroys it (or, in test mode, puts it back at its start pose and plays it again).
public partial class DamageCanvas
{
	public bool testMode;
	public Vector3 moveOffset;
	public float animationDuration;

	private Vector3 origScale;
	private Vector3 origPosition;
	private Vector3 origEulerAngles;

	private IEnumerator playAnimation()
	{
		transform.DOMove(transform.position + moveOffset, animationDuration);
		textMesh.DOFade(0, animationDuration);
		yield return new WaitForSeconds(animationDuration);
	}
}
