// Stand-in for UnityEngine.UI.MaskableGraphic: a Graphic that a Mask may clip; nothing is clipped.

namespace UnityEngine.UI
{
    public class MaskableGraphic : Graphic
    {
    }
}
