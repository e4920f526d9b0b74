/*
 * Starts and stops a Unity XR session at runtime and switches between a monitor camera rig and an
 * XR rig to match. Setting XREnabled to true runs a coroutine that initializes the XR loader and
 * starts its subsystems. Setting it to false stops and deinitializes them, or sets a cancel flag
 * if initialization is still in progress. SyncRigs then sets which rigs and which monitor audio
 * listener are active from the started state. InitControllables exposes both settings as boolean
 * parameters that feed back into the same properties, and Awake and OnDestroy start and tear down
 * XR with the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;
using UnityEngine.XR.Management;
using UltimateCore;
using TMPro;
using UnityEngine.SceneManagement;

namespace UltimateControl
{
    public class XRControllablesSet : ControllablesSet
    {
        public GameObject monitorRig;
        public GameObject XRRig;

        /// <summary>
        /// Serialized start value; Awake starts XR directly when it is true.
        /// </summary>
        [SerializeField] private bool _XREnabled = false;
        protected ParamBool xrEnabledParam;
        [SerializeField] private bool _keepMonitorRigActiveWithXR;

        private bool _XRStarted = false;
        /// <summary>
        /// Set when XR is disabled while StartXR is still awaiting InitializeLoader; StartXR reads
        /// it and clears it.
        /// </summary>
        private bool _XRCancelled = false;

        private Coroutine StartXRCoroutine = null;

        public bool XREnabled
        {
            get { return _XREnabled; }
            set
            {
                if (_XREnabled != value)
                {
                    _XREnabled = value;
                    if (xrEnabledParam != null)
                    {
                        // ValueNoCallback updates the parameter without raising OnValueChanged,
                        // whose listener would call back into this setter.
                        xrEnabledParam.ValueNoCallback = value;
                    }

                    if (_XREnabled == true)
                    {
                        if (StartXRCoroutine == null)
                        {
                            StartXRCoroutine = StartCoroutine(StartXR());
                        }
                        else
                        {
                            // Re-enabling while initialization is pending only clears the cancel
                            // request instead of starting a second coroutine.
                            _XRCancelled = false;
                        }
                    }
                    else
                    {
                        if (StartXRCoroutine != null)
                        {
                            // Initialization cannot be interrupted here, so StartXR deinitializes
                            // the loader once it finishes.
                            _XRCancelled = true;
                        }
                        else
                        {
                            StopXR();
                        }
                    }
                }
            }
        }

        public bool KeepMonitorRigActiveWithXR
        {
            get { return _keepMonitorRigActiveWithXR; }
            set
            {
                if (_keepMonitorRigActiveWithXR != value)
                {
                    _keepMonitorRigActiveWithXR = value;
                    SyncRigs();
                }
            }
        }

        private void SyncRigs()
        {
            if(monitorRig != null)
			{
                // Example: when XR is started and the keep flag is false, only the XR rig is
                // active; when the flag is true, both rigs are active.
                monitorRig.SetActive(!_XRStarted || _keepMonitorRigActiveWithXR);
            }

            if (XRRig != null)
            {
                XRRig.SetActive(_XRStarted);
            }

            AudioListener monitorRigAudioListener = monitorRig != null ? monitorRig.GetComponentInChildren<AudioListener>() : null;
            if (monitorRigAudioListener != null)
            {
                // The listener is disabled only when both rigs are active; every other state
                // re-enables it.
                if (_XRStarted && _keepMonitorRigActiveWithXR)
                {
                    monitorRigAudioListener.enabled = false;
                }
                else
                {
                    monitorRigAudioListener.enabled = true;
                }
            }
        }

        IEnumerator StartXR()
        {
            Debug.Log("StartXR");
            yield return XRGeneralSettings.Instance.Manager.InitializeLoader();
            Debug.Log("XR Initialized");
            // A cancel requested during initialization wins: the loader is deinitialized and XR
            // counts as not started.
            if (_XRCancelled)
            {
                _XRCancelled = false;
                XRGeneralSettings.Instance.Manager.DeinitializeLoader();
                _XRStarted = false;
            }
            else if (XRGeneralSettings.Instance.Manager.activeLoader != null)
            {
                XRGeneralSettings.Instance.Manager.StartSubsystems();
                _XRStarted = true;
            }

            SyncRigs();

            // Clearing the handle tells the XREnabled setter that no initialization is pending.
            StartXRCoroutine = null;
        }

        private void StopXR()
        {
            // Skips the manager calls when XR never started, such as after a failed or cancelled
            // start.
            if (_XRStarted)
            {
                XRGeneralSettings.Instance.Manager.StopSubsystems();
                XRGeneralSettings.Instance.Manager.DeinitializeLoader();
                _XRStarted = false;
                SyncRigs();
            }
        }

        /// <summary>
        /// Same teardown as StopXR but without SyncRigs, because the object is being destroyed.
        /// </summary>
        private void StopXROnDestroy()
        {
            if (_XRStarted)
            {
                XRGeneralSettings.Instance.Manager.StopSubsystems();
                XRGeneralSettings.Instance.Manager.DeinitializeLoader();
                _XRStarted = false;
            }
        }

        protected override List<Controllable> InitControllables()
        {
            List<Controllable> newControllables = new List<Controllable>();
            
            // The field reference lets the XREnabled setter push later changes back into this
            // parameter.
            ParamBool XREnabledParam = xrEnabledParam = new ParamBool("xrEnabled", "XREnabled", "XR (VR) Enabled", _XREnabled, Controllable.LevelOption.Silent);
            XREnabledParam.OnValueChanged.AddListener((param) => { XREnabled = param.Value; });
            newControllables.Add(XREnabledParam);
            
            ParamBool KeepMonitorRigActiveWithXRParam = new ParamBool("keepMonitorRigActiveWithXR", "KeepMonitorRigActiveWithXR", "Keep Monitor Rig Active With XR", _keepMonitorRigActiveWithXR, Controllable.LevelOption.Silent);
            KeepMonitorRigActiveWithXRParam.OnValueChanged.AddListener((param) => { KeepMonitorRigActiveWithXR = param.Value; });
            newControllables.Add(KeepMonitorRigActiveWithXRParam);

            return newControllables;
        }

        public override void Awake()
        {
            // Set before any XR initialization starts below.
            TextureXR.maxViews = 2;
            if (_XREnabled == true)
            {
                // Starts XR directly because the setter acts only on a change of value, and
                // _XREnabled is already true here.
                StartXRCoroutine = StartCoroutine(StartXR());
            }
            base.Awake();
        }

        protected override void OnDestroy()
        {
            StopXROnDestroy();
            base.OnDestroy();
        }
    }
}
