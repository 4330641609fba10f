using UnityEngine;

public static class Vector3Extensions
{
    // The point on the ground plane: (x, z).
    public static Vector2 Vector3To2(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }
}
