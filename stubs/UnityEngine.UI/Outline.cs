// Stand-in for UnityEngine.UI.Outline: a Shadow drawn on four sides; nothing is drawn.

namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
