/*
 * Exposes application-level controls as a controllables set: a Quit action that calls
 * Application.Quit, and a read-only FPS parameter. Start creates a stopwatch. Each Update then
 * measures the time since the previous frame, adds that frame's rate to a running sum and, once
 * the configured interval has run out, publishes the average rate to the FPS parameter.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UltimateCore;

namespace UltimateControl
{
    public class ApplicationControllablesSet : ControllablesSet
    {
        /// <summary>
        /// How often, in milliseconds, the averaged frame rate is written to the FPS parameter.
        /// </summary>
        public float fpsUpdateIntervalInMilliseconds = 500f;

        protected ParamFloat fpsParam;

        protected float timeLeft;
        protected float accum;
        protected int frames;
        protected float lastUpdateTime;
        protected Stopwatch stopwatch;
        protected float frequency;


        protected override List<Controllable> InitControllables()
        {
            List<Controllable> controllables = new List<Controllable>();

            Action quitAction = new Action("quit", "Quit", "Quit");

            quitAction.OnTriggered.AddListener((_) =>
            {
                Application.Quit();
            });

            controllables.Add(quitAction);

            // The FPS parameter only displays measured values: it is never stored, restored,
            // undone or made interactable.
            fpsParam = new ParamFloat(this, "fps", "FPS", "FPS", 0f, 1, "");
            fpsParam.Max = 300;
            fpsParam.isStorable = false;
            fpsParam.isRestorable = false;
            fpsParam.undoEnabled = false;
            fpsParam.SetNeverInteractable();
            controllables.Add(fpsParam);

            return controllables;
        }

        protected float GetElapsedMilliseconds()
        {
            if (stopwatch != null)
            {
                // Ticks times the milliseconds-per-tick factor computed in Start gives
                // milliseconds; before Start runs there is no stopwatch and the result is 0.
                return stopwatch.ElapsedTicks * frequency;
            }
            return 0;
        }

        void UpdateFPS()
        {
            float timeNow = GetElapsedMilliseconds();
            float di = timeNow - lastUpdateTime;

            timeLeft -= di;
            // Adds this frame's instantaneous rate, e.g. a 20 ms frame adds 1000 / 20 = 50.
            accum += 1000f / di;
            lastUpdateTime = timeNow;
            ++frames;

            // timeLeft starts at 0, so the first Update publishes at once. After that, with a 500
            // ms interval and steady 20 ms frames, 25 frames add up to 1250, which publishes an
            // average of 50.
            if (timeLeft <= 0 && frames != 0)
            {
                fpsParam.Value = accum / frames;
                // Adding the interval instead of resetting to it carries any overshoot into the
                // next window.
                timeLeft += fpsUpdateIntervalInMilliseconds;
                accum = 0;
                frames = 0;
            }
        }

        public override void Awake()
        {
            if (!awakeCalled)
            {
                // Switches this thread to en-US before base.Awake, so number formatting and
                // parsing use '.' as the decimal separator.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");

                base.Awake();
            }
        }

        protected virtual void Start()
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();
            // Milliseconds per stopwatch tick, used by GetElapsedMilliseconds.
            frequency = 1000.0f / Stopwatch.Frequency;
        }

        protected virtual void Update()
        {
            UpdateFPS();
        }
    }
}
