/*
 * Slides the object along local X to endPos with DOTween, then snaps it back and repeats.
 */
using UnityEngine;
using DG.Tweening;

public partial class WipeEffect : MonoBehaviour {
	void Start() {
		origPos = transform.localPosition;
		transform.DOLocalMoveX(endPos,duration);
	}

	void Update() {
		timePassed += Time.deltaTime;
		if (timePassed >= loopTime) {
			// Resetting to -duration delays the next restart by duration plus loopTime, so
			// duration 1 and loopTime 2 repeat every 3 seconds.
			timePassed = -duration;
			transform.localPosition = origPos;
			transform.DOLocalMoveX(endPos,duration);
		}
	}
}
