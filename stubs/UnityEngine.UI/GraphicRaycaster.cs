// Stand-in for UnityEngine.UI.GraphicRaycaster: can be enabled and disabled; nothing is hit, as nothing is drawn.

namespace UnityEngine.UI
{
    public class GraphicRaycaster : EventSystems.UIBehaviour
    {
    }
}
