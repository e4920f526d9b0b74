// Stand-in for the engine (not the engine): UnityEngine.Assertions, which 008's UI imports without
// using any of its types; the namespace needs one type to exist.
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
