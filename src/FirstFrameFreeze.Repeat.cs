/*
 * Turns off the freeze flag on this object's SkeletonGraphic at Start so its Spine animation
 * plays.
 */
using UnityEngine;

using Spine.Unity;

public class FirstFrameFreeze : MonoBehaviour
{
    void Start()
    {
        SkeletonGraphic anim = gameObject.GetComponent<SkeletonGraphic>();
        if( anim.freeze )
            anim.freeze = false;
    }
}
