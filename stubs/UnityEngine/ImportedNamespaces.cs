// Stand-in for Unity engine namespaces that the game only imports (UnityEngine.Android, UnityEngine.Rendering,
// UnityEngine.Serialization): nothing of them is used, so each holds only an internal placeholder.
namespace UnityEngine.Android { internal static class Placeholder { } }

namespace UnityEngine.Rendering { internal static class Placeholder { } }

namespace UnityEngine.Serialization { internal static class Placeholder { } }
