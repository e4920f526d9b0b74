/*
 * Exposes an HDRP camera's upscaling settings as controllable params, and for the main desktop
 * camera also vsync, screen resolution, fullscreen and field of view. InitControllables builds
 * each param from the current camera or screen state and attaches a listener that writes every
 * change straight back; none of these params is stored, restored or undoable. Resolution and
 * fullscreen share state through resolutionValue and isFullScreen, and both listeners call
 * SyncScreen so that changing either one reapplies the pair together. Awake finds the camera data
 * and the Camera before handing over to the base Awake.
 */
using System.Collections.Generic;
using UltimateCore;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
    public class CameraControllablesSet : ControllablesSet
    {
        /// <summary>
        /// Optional in the inspector; Awake falls back to the HDAdditionalCameraData on this
        /// GameObject, and the Camera is then read from whichever object holds that data.
        /// </summary>
        [SerializeField]
        protected HDAdditionalCameraData cameraData;
        protected Camera cameraComponent;

        /// <summary>
        /// Gates the vsync, resolution, fullscreen and FOV params; without it only the two
        /// upscaling params are built.
        /// </summary>
        [SerializeField]
        protected bool isMainDesktopCamera = false;

        protected List<Controllable> controllablesList = new List<Controllable>();
        /// <summary>
        /// DLSS and FSR number their quality levels differently, so one shared name maps to two
        /// values: "Quality" is 2 for DLSS but 0 for FSR, and "Performance" is 0 for DLSS but 2 for
        /// FSR. Only the numbers 0 to 3 have names.
        /// </summary>
        protected Dictionary<string, int> dlssQualityNameToInt = new Dictionary<string, int>() { { "Quality", 2 }, { "Balanced", 1 }, { "Performance", 0 }, { "Ultra Performance", 3 } };
        protected Dictionary<int, string> dlssQualityIntToName = new Dictionary<int, string>() { { 2, "Quality" }, { 1, "Balanced" }, { 0, "Performance" }, { 3, "Ultra Performance" } };
        protected Dictionary<string, int> fsrQualityNameToInt = new Dictionary<string, int>() { { "Quality", 0 }, { "Balanced", 1 }, { "Performance", 2 }, { "Ultra Performance", 3 } };
        protected Dictionary<int, string> fsrQualityIntToName = new Dictionary<int, string>() { { 0, "Quality" }, { 1, "Balanced" }, { 2, "Performance" }, { 3, "Ultra Performance" } };
        /// <summary>
        /// Filled only for the main desktop camera and keyed by "widthxheight"; refresh rate is not
        /// part of the key, and SyncScreen passes only width and height.
        /// </summary>
        protected Dictionary<string, Resolution> resolutionNameToResolution = new Dictionary<string, Resolution>();
        /// <summary>
        /// Name of the chosen resolution, such as "1920x1080"; set in InitControllables and
        /// afterwards by the resolution param.
        /// </summary>
        protected string resolutionValue = null;
        protected bool isFullScreen = false;

        /// <summary>
        /// Reapplies the chosen resolution in the chosen window mode, so it needs both fields
        /// current; a name missing from the dictionary leaves the screen untouched. Full screen
        /// uses FullScreenWindow, the borderless mode, rather than exclusive full screen.
        /// </summary>
        protected void SyncScreen()
        {
            if(resolutionNameToResolution.TryGetValue(resolutionValue, out Resolution res))
            {
                if(isFullScreen)
                {
                    Screen.SetResolution(res.width, res.height, FullScreenMode.FullScreenWindow);
                }
                else
                {
                    Screen.SetResolution(res.width, res.height, FullScreenMode.Windowed);
                }
            }
        }

        /// <summary>
        /// Builds params only when both camera references were found in Awake; otherwise the list
        /// comes back empty. Params are appended to the controllablesList field, which is not
        /// cleared here, so each call adds to the entries of earlier calls.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            if(cameraData != null && cameraComponent != null)
            {
                // DLSS/FSR
                ParamBool enableDynamicResolutionParam = new ParamBool(this, "enableDynamicResolution", "EnableDynamicResolution", "Enable DLSS/FSR", cameraData.allowDynamicResolution);
                enableDynamicResolutionParam.isStorable = false;
                enableDynamicResolutionParam.isRestorable = false;
                enableDynamicResolutionParam.undoEnabled = false;
                // Writes only allowDynamicResolution; which of DLSS or FSR does the upscaling is
                // not chosen here.
                enableDynamicResolutionParam.OnValueChanged.AddListener((param) =>
                {
                    cameraData.allowDynamicResolution = param.Value;
                });
                controllablesList.Add(enableDynamicResolutionParam);
                List<string> dlssFsrQualityNames = new List<string>();
                dlssFsrQualityNames.Add("Quality");
                dlssFsrQualityNames.Add("Balanced");
                dlssFsrQualityNames.Add("Performance");
                dlssFsrQualityNames.Add("Ultra Performance");
                // The starting choice is read from the DLSS setting alone and translated through
                // the DLSS table, so a stored 1 shows as "Balanced".
                string dlssFsrQualityNameValue = dlssQualityIntToName[(int)cameraData.deepLearningSuperSamplingQuality];
                ParamStringChooser dlssFSRQualityParam = new ParamStringChooser(this, "dlssFSRQuality", "DLSSFSRQuality", "DLSS/FSR Quality", dlssFsrQualityNameValue, dlssFsrQualityNames);
                dlssFSRQualityParam.isStorable = false;
                dlssFSRQualityParam.isRestorable = false;
                dlssFSRQualityParam.undoEnabled = false;
                // A chosen name is written to both upscalers through their own tables: "Balanced"
                // sets 1 for both, "Ultra Performance" sets 3 for both, and "Quality" sets DLSS to
                // 2 and FSR to 0.
                dlssFSRQualityParam.OnValueChanged.AddListener((param) =>
                {
                    cameraData.deepLearningSuperSamplingQuality = (uint)dlssQualityNameToInt[param.Value];
                    cameraData.fidelityFX2SuperResolutionQuality = (uint)fsrQualityNameToInt[param.Value];
                });
                controllablesList.Add(dlssFSRQualityParam);

                if(isMainDesktopCamera)
                {
                    // Vsync
                    ParamBool vsyncEnabledParam = new ParamBool(this, "vsyncEnabled", "VsyncEnabled", "Vsync Enabled", QualitySettings.vSyncCount > 0);
                    vsyncEnabledParam.isStorable = false;
                    vsyncEnabledParam.isRestorable = false;
                    vsyncEnabledParam.undoEnabled = false;
                    vsyncEnabledParam.OnValueChanged.AddListener((param) =>
                    {
                        // Only 0 or 1 is written, so a vSyncCount of 2 read at start shows as
                        // enabled but becomes 1 once the param is changed.
                        QualitySettings.vSyncCount = param.Value ? 1 : 0;
                    });
                    controllablesList.Add(vsyncEnabledParam);

                    // Screen Resolution
                    List<string> resolutionNames = new List<string>();
                    Resolution[] resolutions = Screen.resolutions;
                    // The current size is taken from Screen.width and Screen.height, the live
                    // window, which in windowed mode may be a size missing from
                    // Screen.resolutions.
                    Resolution currentRes = new Resolution();
                    currentRes.width = Screen.width;
                    currentRes.height = Screen.height;
                    currentRes.refreshRateRatio = Screen.currentResolution.refreshRateRatio;
                    // This local shadows the field of the same name; the field is assigned from it
                    // on the next line.
                    string resolutionValue = $"{currentRes.width}x{currentRes.height}";
                    this.resolutionValue = resolutionValue;
                    // Screen.resolutions can list one size several times at different refresh
                    // rates; only the first entry for each name is kept, so each name appears once
                    // in the chooser.
                    foreach (Resolution res in resolutions)
                    {
                        string resolutionName = $"{res.width}x{res.height}";
                        if (!resolutionNameToResolution.ContainsKey(resolutionName))
                        {
                            resolutionNames.Add(resolutionName);
                            resolutionNameToResolution.Add(resolutionName, res);
                        }
                    }
                    // Adds the live window size when it is not among the listed sizes, so the
                    // chooser's starting value is always one of its options, e.g. a 1280x720
                    // window on a list without that size.
                    if (!resolutionNameToResolution.ContainsKey(resolutionValue))
                    {
                        resolutionNames.Add(resolutionValue);
                        resolutionNameToResolution.Add(resolutionValue, currentRes);
                    }
                    ParamStringChooser resolutionParam = new ParamStringChooser(this, "resolution", "Resolution", "Screen Resolution", resolutionValue, resolutionNames);
                    resolutionParam.isStorable = false;
                    resolutionParam.isRestorable = false;
                    resolutionParam.undoEnabled = false;
                    resolutionParam.OnValueChanged.AddListener((param) =>
                    {
                        this.resolutionValue = param.Value;
                        SyncScreen();
                    });
                    controllablesList.Add(resolutionParam);

                    // Fullscreen Mode
                    isFullScreen = Screen.fullScreen;
                    ParamBool fullscreenParam = new ParamBool(this, "fullscreen", "Fullscreen", "Fullscreen Mode", isFullScreen);
                    fullscreenParam.isStorable = false;
                    fullscreenParam.isRestorable = false;
                    fullscreenParam.undoEnabled = false;
                    fullscreenParam.OnValueChanged.AddListener((param) =>
                    {
                        this.isFullScreen = param.Value;
                        SyncScreen();
                    });
                    controllablesList.Add(fullscreenParam);

                    // FOV
                    ParamFloat fovParam = new ParamFloat(this, "fov", "FOV", "Field of View", cameraComponent.fieldOfView);
                    fovParam.isStorable = false;
                    fovParam.isRestorable = false;
                    fovParam.undoEnabled = false;
                    fovParam.Min = 1;
                    fovParam.Max = 179;
                    // Hidden rather than left out for orthographic cameras, where fieldOfView does
                    // not shape the view; visibility is set once here and does not follow later
                    // projection changes.
                    fovParam.Visible = !cameraComponent.orthographic;
                    fovParam.OnValueChanged.AddListener((param) =>
                    {
                        cameraComponent.fieldOfView = param.Value;
                    });
                    controllablesList.Add(fovParam);
                }
            }

            return controllablesList;
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; an empty id gets
        /// the default "Camera" and an existing id is kept.
        /// </summary>
        protected virtual void Reset()
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = "Camera";
            }
        }

        /// <summary>
        /// Resolves cameraData and cameraComponent before base.Awake runs; InitControllables builds
        /// nothing unless both are set.
        /// </summary>
        public override void Awake()
        {
            if (cameraData == null)
            {
                cameraData = GetComponent<HDAdditionalCameraData>();
            }
            if (cameraData != null)
            {
                cameraComponent = cameraData.GetComponent<Camera>();
            }
            base.Awake();
        }
    }
}
