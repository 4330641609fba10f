using System;
using UnityEngine;

public static class TransformExtensions
{
    // Runs the action on the transform and then on every descendant, depth first.
    public static void ApplyRecursively(this Transform transform, Action<Transform> action)
    {
        action(transform);
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).ApplyRecursively(action);
        }
    }

    // Whether the other transform is this one or lies below it.
    public static bool IsTransformMyChild(this Transform transform, Transform other)
    {
        return other != null && other.IsChildOf(transform);
    }
}
