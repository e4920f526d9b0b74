// Stand-in for the engine's UI helpers in UnityEngine (rect-transform maths, display, profiler markers), not
// the engine: one display, screen-space points mapped through the rect's transform.
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        /// <summary>Without a camera (overlay canvas) the screen point is a world point; with one, the pointer ray meets the rect's plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world = new Vector3(screenPoint.x, screenPoint.y, 0);
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
                if (!plane.Raycast(ray, out float distance))
                    return false;
                world = ray.GetPoint(distance);
            }
            Vector3 local = rect.InverseTransformPoint(world);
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
        None = 0, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchorMinX = 0x100, AnchorMinY = 0x200,
        AnchorMaxX = 0x400, AnchorMaxY = 0x800, Anchors = AnchorMinX | AnchorMinY | AnchorMaxX | AnchorMaxY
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
