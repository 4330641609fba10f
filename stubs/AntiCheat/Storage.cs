// Stands in for CodeStage.AntiCheat.Storage (Anti-Cheat Toolkit): the code names the namespace in a using
// directive and calls nothing in it, so it holds only an internal marker type.
namespace CodeStage.AntiCheat.Storage { internal static class NamespaceMarker { } }
