// Stand-in for the Unity engine (not the engine): the members only 007 calls: IMGUI styles as plain
// data (nothing is drawn) and a namespace it imports without using.
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }

namespace UnityEngine
{
    /// <summary>Space around a GUI element, in pixels.</summary>
    public partial class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    /// <summary>How a GUI element looks: here only its margin.</summary>
    public partial class GUIStyle
    {
        public RectOffset margin = new RectOffset();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
        }
    }

    public partial class GUISkin
    {
        public GUIStyle box = new GUIStyle();
    }

    public static partial class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }
}
