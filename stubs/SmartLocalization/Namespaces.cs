// Stands in for Smart Localization: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace SmartLocalization { internal static class NamespaceMarker { } }
