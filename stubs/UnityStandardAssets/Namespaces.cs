// Stands in for Unity's Standard Assets image effects: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace UnityStandardAssets.ImageEffects { internal static class NamespaceMarker { } }
