// Stands in for MarchingBytes' object pool: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace MarchingBytes { internal static class NamespaceMarker { } }
