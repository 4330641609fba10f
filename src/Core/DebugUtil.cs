/*
 * Builds a slash-separated hierarchy path for a game object by walking up through its parents, for
 * use in debug output.
 */
using UnityEngine;

namespace Core
{
    public static class DebugUtil
    {
        // The object's path in its scene hierarchy, e.g. "Canvas/Menu/Button".
        public static string GetScenePath(GameObject gameObject)
        {
            if (gameObject == null)
            {
                // A null object gives the text "null", so callers can log it without checking
                // first.
                return "null";
            }
            string path = gameObject.name;
            for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }
    }
}
