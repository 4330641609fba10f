using System.Collections.Generic;
using UnityEngine;

namespace Core.UI
{
    /// <summary>
    /// Marks a screen area (this rect) where presses belong to the UI, so the world behind it
    /// ignores them while the object is active.
    /// </summary>
    public class InterceptInputBehaviour : MonoBehaviour
    {
        private static readonly List<InterceptInputBehaviour> s_Active = new List<InterceptInputBehaviour>();

        private void OnEnable()
        {
            s_Active.Add(this);
        }

        private void OnDisable()
        {
            s_Active.Remove(this);
        }

        public static bool IgnoreInput(Vector3 screenPosition)
        {
            for (int i = 0; i < s_Active.Count; ++i)
            {
                var rectTransform = s_Active[i].transform as RectTransform;
                if (rectTransform == null)
                {
                    continue;
                }
                Canvas canvas = rectTransform.GetRootCanvas();
                if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPosition, canvas.GetWorldCamera()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
