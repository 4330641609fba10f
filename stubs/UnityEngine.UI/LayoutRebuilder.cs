// Stand-in for UnityEngine.UI.LayoutRebuilder: no layout is computed, so a rebuild does nothing.

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
