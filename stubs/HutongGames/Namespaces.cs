// Stands in for PlayMaker (HutongGames): the code names these namespaces in using directives and calls nothing in them,
// so each holds only an internal marker type.
namespace HutongGames.PlayMaker { internal static class NamespaceMarker { } }
