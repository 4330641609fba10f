// Stands in for Vexe's VFW editor framework: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace Vexe.Runtime.Types { internal static class NamespaceMarker { } }
