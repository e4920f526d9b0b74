// Stand-in for the engine's cursor settings (not the engine): data only, no cursor is shown or locked.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked }

    public static partial class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SubscribeReset() => EngineLoop.Resetting += () =>
        {
            visible = true;
            lockState = CursorLockMode.None;
        };
    }
}
