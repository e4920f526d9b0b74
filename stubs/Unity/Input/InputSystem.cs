// Stand-in for the Input System package (not the package): actions and devices as data. No device is
// read; a test or the start sets an action's value and raises its phases.
using System;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Started = 2, Performed, Canceled }

    public partial class InputAction
    {
        object value;

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>The value last set, or the type's default.</summary>
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        /// <summary>Stand-in: sets the value the bound control reports.</summary>
        public void SetValue(object newValue) => value = newValue;

        /// <summary>Stand-in: raises the phase's event, as the package does while the action is enabled.</summary>
        public void Raise(InputActionPhase phase)
        {
            if (!enabled) return;
            var context = new CallbackContext { action = this, phase = phase };
            (phase == InputActionPhase.Started ? started : phase == InputActionPhase.Performed ? performed : phase == InputActionPhase.Canceled ? canceled : null)?.Invoke(context);
        }

        public partial struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputActionPhase phase { get; internal set; }
        }
    }

    public partial class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    public partial class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public int deviceId { get; set; } = 1;
    }
}
