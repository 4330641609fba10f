/*
 * Holds a position and rotation apart from any Transform. The Transform constructor copies world
 * position and rotation, so later moves of that Transform do not reach it. The direction
 * properties rotate unit axes by mRotation on each read.
 */
using UnityEngine;

/// <summary>
/// A position and rotation held as plain values, for rail spines and formation placements.
/// </summary>
public class LocalTransform
{
    public Vector3 mPosition;
    public Quaternion mRotation;

    public LocalTransform()
    {
        mPosition = Vector3.zero;
        mRotation = Quaternion.identity;
    }

    public LocalTransform(Vector3 position, Quaternion rotation)
    {
        mPosition = position;
        mRotation = rotation;
    }

    public LocalTransform(Transform transform)
        : this(transform.position, transform.rotation)
    {
    }

    public LocalTransform(LocalTransform other)
        : this(other.mPosition, other.mRotation)
    {
    }

    public Vector3 mForward { get { return mRotation * Vector3.forward; } }
    public Vector3 mRight { get { return mRotation * Vector3.right; } }
    public Vector3 mLeft { get { return mRotation * Vector3.left; } }
}
