// Stands in for DG.DemiEditor (DOTween's editor library): the code names the namespace in a using
// directive and calls nothing in it, so it holds only an internal marker type.
namespace DG.DemiEditor { internal static class NamespaceMarker { } }
