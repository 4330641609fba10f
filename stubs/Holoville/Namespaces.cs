// Stands in for HOTween (Holoville): the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace Holoville.HOTween.Plugins { internal static class NamespaceMarker { } }
