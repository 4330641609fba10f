// Stands in for Maestro, a library that the code names only in using directives (it calls nothing in it),
// so the namespace holds only an internal marker type.
namespace Maestro { internal static class NamespaceMarker { } }
