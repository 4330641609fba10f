using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public struct Circle2D
    {
        public Vector2 center;
        public float radius;

        public Circle2D(Vector2 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }

        // Where the ray meets the circle, nearest first; points behind the ray's origin are left
        // out, so a ray from inside gives one point.
        public Vector2[] Intersection(Ray2D ray)
        {
            Vector2 direction = ray.direction.normalized;
            Vector2 offset = ray.origin - center;
            float b = Vector2.Dot(offset, direction);
            float c = offset.sqrMagnitude - radius * radius;
            float discriminant = b * b - c;
            var points = new List<Vector2>(2);
            if (discriminant < 0f)
            {
                return points.ToArray();
            }
            float root = Mathf.Sqrt(discriminant);
            float near = -b - root;
            float far = -b + root;
            if (near >= 0f)
            {
                points.Add(ray.origin + direction * near);
            }
            if (far >= 0f && far > near)
            {
                points.Add(ray.origin + direction * far);
            }
            return points.ToArray();
        }
    }
}
