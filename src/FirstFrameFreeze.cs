/*
 * Unfreezes the SkeletonGraphic on the same object at startup, if it begins frozen, so its
 * animation plays.
 */
using Spine.Unity;
using UnityEngine;

public class FirstFrameFreeze : MonoBehaviour {
    void Start () {
        SkeletonGraphic skeleton = gameObject.GetComponent<SkeletonGraphic>();
        if (skeleton.freeze) {
            skeleton.freeze = false;
        }
	}
}
