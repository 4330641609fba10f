// Stands in for PicoJSON: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace PicoJSON { internal static class NamespaceMarker { } }
