// Stands in for BestHTTP: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace BestHTTP { internal static class NamespaceMarker { } }
