// Namespaces that src/ imports but from which it uses no type: each only needs to exist.
// Coffee.UIExtensions: the UI particle/effect extensions package (imported by QuestsManager).
// MatchCombo: a namespace of another project's scripts (imported by UIManager).
// UnityEngine.Advertisements: the Unity Ads service (imported by AdTools, AdsInitializer, GameStartController, UserTools).
namespace Coffee.UIExtensions { internal static class NamespaceMarker { } }
namespace MatchCombo { internal static class NamespaceMarker { } }
namespace UnityEngine.Advertisements { internal static class NamespaceMarker { } }
