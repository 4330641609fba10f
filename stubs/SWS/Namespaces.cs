// Stands in for Simple Waypoint System (SWS): the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace SWS { internal static class NamespaceMarker { } }
