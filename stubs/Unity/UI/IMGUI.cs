// Stand-in for the engine's immediate-mode GUI styles (UnityEngine), not the engine: styles hold their
// margins; nothing is drawn.
namespace UnityEngine
{
    public partial class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public partial class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom); }
        public RectOffset margin { get; set; } = new RectOffset();
    }

    public partial class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static partial class GUI
    {
        static GUISkin s_Skin;
        /// <summary>
        /// Readable anywhere here, giving a blank skin made on first read; Unity allows it only in
        /// OnGUI.
        /// </summary>
        public static GUISkin skin => s_Skin ??= ScriptableObject.CreateInstance<GUISkin>();
    }
}
