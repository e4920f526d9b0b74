// Stand-in for the engine (not the engine): namespaces that this code imports without using any of
// their types; each needs one type to exist.
namespace UnityEngine.Animations { internal static class NamespaceMarker { } }
namespace UnityEngine.Video { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }
namespace Unity.Burst.Intrinsics { internal static class NamespaceMarker { } }
namespace UnityEngine.Serialization { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering.RenderGraphModule { internal static class NamespaceMarker { } }
namespace Unity.Mathematics { internal static class NamespaceMarker { } }
namespace Unity.Collections.LowLevel.Unsafe { internal static class NamespaceMarker { } }
