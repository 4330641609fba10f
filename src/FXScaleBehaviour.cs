using UnityEngine;
using Core;

/// <summary>
/// Scales an effect to match the radius of the capsule collider
/// found on or around its parent.
/// </summary>
public partial class FXScaleBehaviour : MonoBehaviour
{
    void Start()
    {
        if (transform.parent == null)
            return;

        // Looks first among the parent's children, which include this effect itself, then up from
        // the parent.
        CapsuleCollider capsule = transform.parent.GetComponentInChildren<CapsuleCollider>();
        if (capsule == null)
        {
            capsule = transform.parent.GetComponentInParent<CapsuleCollider>();
            if (capsule == null)
                return;
        }

        Vector3 capsuleScale = capsule.transform.lossyScale;
        // The larger of the x and z world scales is used, so the effect covers the widest side of
        // the capsule.
        float radius = Mathf.Max(capsuleScale.x, capsuleScale.z) * capsule.radius;
        // For example, radius 2 with a reference radius of 1 and a max scale of 1.5 gives a scale
        // of 1.5.
        FXUtil.Scale(gameObject, Mathf.Min(radius / m_ReferenceRadius, m_MaxScale));
    }
}
