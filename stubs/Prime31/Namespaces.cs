// Stands in for Prime31's libraries (Prime31, StateKit, ZestKit): the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace Prime31 { internal static class NamespaceMarker { } }
namespace Prime31.StateKit { internal static class NamespaceMarker { } }
namespace Prime31.ZestKit { internal static class NamespaceMarker { } }
