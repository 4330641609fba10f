// Stands in for BitBenderGames' touch camera library: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace BitBenderGames { internal static class NamespaceMarker { } }
