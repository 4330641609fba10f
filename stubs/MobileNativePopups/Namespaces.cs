// Stands in for the Mobile Native Popups plugin: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace MobileNativePopups { internal static class NamespaceMarker { } }
