// Stand-in for the Unity engine (not the engine): what only 007 needs: a namespace it imports
// without using any of its types.
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }
