// Stand-in for UnityEngine.RectTransformUtility: maps screen points onto the plane of a RectTransform and
// back. With no camera (an overlay canvas) a screen pixel is a world unit; with a camera, the camera's own
// projection is used.

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 screenPoint = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screenPoint.x, screenPoint.y);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (distance < 0f)
            {
                return false;
            }
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 worldPoint;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // Unlike Unity, on the frame Input.tapFrame this returns true without testing the
            // point whenever rect is Input.tapTarget or one of its parents; otherwise the point is
            // tested against the rect as in Unity.
            if (Time.frameCount == Input.tapFrame && Input.tapTarget != null && rect != null && Input.tapTarget.IsChildOf(rect))
            {
                return true;
            }
            Vector2 localPoint;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out localPoint))
            {
                return false;
            }
            return rect.rect.Contains(localPoint);
        }
    }
}
