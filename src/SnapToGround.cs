/*
 * Each LateUpdate, casts a ray straight down from above the parent (or from the object itself when
 * it has no parent) and moves the object to the hit height at the parent's x and z. It can
 * optionally face the ground normal. A fixed rotation applied afterwards overrides that alignment.
 */
using UnityEngine;

public partial class SnapToGround : MonoBehaviour
{
    private void Start()
    {
        t = transform;
    }

    private void LateUpdate()
    {
        snapToGround();

        if (snapRotation)
        {
            snapTransformRotation();
        }
    }

    private void snapTransformRotation()
    {
        t.eulerAngles = snapRotationValue;
    }

    public void snapToGround()
    {
        var target = t.parent ?? t;

        // raycastOffset lifts the ray origin, so ground slightly above the pivot is still hit; on
        // a miss, the position stays unchanged.
        var ray = new Ray(new Vector3(target.position.x, target.position.y + raycastOffset, target.position.z),
            Vector3.down);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask.value))
        {
            t.position = new Vector3(target.position.x, hit.point.y, target.position.z);

            if (matchGroundRotation)
            {
                t.rotation = Quaternion.LookRotation(hit.normal);
            }
        }
    }
}
