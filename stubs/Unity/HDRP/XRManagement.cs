// Stand-in for the engine's XR plug-in management, not the engine: no headset; the loader's
// start and stop are kept as data.
using System.Collections;

namespace UnityEngine.XR.Management
{
    public partial class XRGeneralSettings : ScriptableObject
    {
        internal static XRGeneralSettings s_Instance;
        public static XRGeneralSettings Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = CreateInstance<XRGeneralSettings>();
                return s_Instance;
            }
        }

        public XRManagerSettings Manager = CreateInstance<XRManagerSettings>();
    }

    /// <summary>Initializes the loader (done after one frame) and deinitializes it; subsystems have nothing to run.</summary>
    public partial class XRManagerSettings : ScriptableObject
    {
        public bool isInitializationComplete { get; private set; }
        public XRLoader activeLoader { get; private set; }

        public IEnumerator InitializeLoader()
        {
            yield return null;
            activeLoader = CreateInstance<XRLoader>();
            isInitializationComplete = true;
        }

        public void DeinitializeLoader() { activeLoader = null; isInitializationComplete = false; }
        public void StartSubsystems() { }
        public void StopSubsystems() { }
    }

    /// <summary>A started loader: it drives no headset.</summary>
    public class XRLoader : ScriptableObject { }
}
