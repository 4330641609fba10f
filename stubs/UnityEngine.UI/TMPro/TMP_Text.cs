// Stand-in for TMPro (TextMesh Pro). The code names only the namespace; this class is here so that it exists.

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
    }
}
