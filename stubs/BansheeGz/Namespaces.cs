// Stands in for BansheeGz's BGCurve and BGDatabase: the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace BansheeGz.BGSpline.Curve { internal static class NamespaceMarker { } }
namespace BansheeGz.BGDatabase { internal static class NamespaceMarker { } }
