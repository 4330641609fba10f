using UnityEngine;

namespace Core
{
    /// <summary>
    /// A world position and rotation held apart from any Transform, for camera and rail maths.
    /// </summary>
    public class SimpleTransform
    {
        private Vector3 m_Position;
        private Quaternion m_Rotation;

        public SimpleTransform(Vector3 position, Quaternion rotation)
        {
            m_Position = position;
            m_Rotation = rotation;
        }

        public SimpleTransform(Transform transform)
            : this(transform.position, transform.rotation)
        {
        }

        public Vector3 GetPosition()
        {
            return m_Position;
        }

        public Quaternion GetRotation()
        {
            return m_Rotation;
        }

        public void SetRotation(Quaternion rotation)
        {
            m_Rotation = rotation;
        }

        public void SetTransform(Transform transform)
        {
            transform.position = m_Position;
            transform.rotation = m_Rotation;
        }

        public static SimpleTransform Lerp(SimpleTransform from, SimpleTransform to, float t)
        {
            return new SimpleTransform(Vector3.Lerp(from.m_Position, to.m_Position, t), Quaternion.Slerp(from.m_Rotation, to.m_Rotation, t));
        }

        // Mirrors across a line on the ground plane (x, z): the position is mirrored, and the
        // facing is turned to look along the mirrored forward with the same up.
        public static SimpleTransform Reflect2D(SimpleTransform source, Ray2D mirror)
        {
            Vector3 normal = Vector3.Cross(Util.Vector2To3(mirror.direction, 0f), Vector3.up).normalized;
            Vector3 linePoint = Util.Vector2To3(mirror.origin, source.m_Position.y);
            Vector3 position = source.m_Position - 2f * Vector3.Dot(source.m_Position - linePoint, normal) * normal;
            Vector3 forward = Vector3.Reflect(source.m_Rotation * Vector3.forward, normal);
            Vector3 up = Vector3.Reflect(source.m_Rotation * Vector3.up, normal);
            return new SimpleTransform(position, Quaternion.LookRotation(forward, up));
        }

        // Mirrors across the plane through planePoint with the given normal. A true reflection
        // flips handedness, which no rotation can hold, so the rotation is rebuilt from the
        // mirrored forward and up.
        public static SimpleTransform FudgedReflect3D(SimpleTransform source, Vector3 planePoint, Vector3 planeNormal)
        {
            Vector3 normal = planeNormal.normalized;
            Vector3 position = source.m_Position - 2f * Vector3.Dot(source.m_Position - planePoint, normal) * normal;
            Vector3 forward = Vector3.Reflect(source.m_Rotation * Vector3.forward, normal);
            Vector3 up = Vector3.Reflect(source.m_Rotation * Vector3.up, normal);
            return new SimpleTransform(position, Quaternion.LookRotation(forward, up));
        }
    }
}
