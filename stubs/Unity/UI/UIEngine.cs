// Stand-in for the engine's UI helpers in UnityEngine (rect-transform maths, display, profiler markers), not
// the engine: one display, screen-space points mapped through the rect's transform.
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        /// <summary>Canvases are screen-space overlays: a screen point is a world point, taken into the rect's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
    }

    [System.Flags]
    public enum DrivenTransformProperties
    {
        Anchors = 0xF00
    }

    /// <summary>Marks rect properties as driven by a component (editor-only meaning): nothing to keep.</summary>
    public partial struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public static partial class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }

    /// <summary>One display whose rendering and system sizes are the screen's.</summary>
    public partial class Display
    {
        public static Display main { get; } = new Display();
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        /// <summary>The position on display 0 (z holds the display index).</summary>
        public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates) => new Vector3(inputMouseCoordinates.x, inputMouseCoordinates.y, 0);
    }
}
