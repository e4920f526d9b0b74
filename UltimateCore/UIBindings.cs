using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// The widgets registered on one core object (controllable, set, group, container), grouped by
    /// role ("ValueSlider", "IdText"...). Registering a widget pushes the object's state into it and
    /// hooks its events; deregistering unhooks it. RefreshAll pushes the state into every widget,
    /// and is called by the owner whenever its state changes.
    /// </summary>
    public class UIBindings
    {
        #region Roles

        /// <summary>
        /// One role: the widgets with their unhook actions, and how the state is pushed into a widget.
        /// </summary>
        protected class Role
        {
            public readonly Dictionary<Object, System.Action> widgets = new Dictionary<Object, System.Action>();
            public System.Action<Object> refresh;
        }

        protected readonly Dictionary<string, Role> _roles = new Dictionary<string, Role>();

        /// <summary>
        /// True while a slider's range is pushed into it: the slider re-clamps its value and raises
        /// onValueChanged, which must not reach the object.
        /// </summary>
        protected bool _pushingRange;

        /// <summary>
        /// Adds the widget to the role (made on first use), hooks it and pushes the state into it.
        /// A null widget or one already in the role is ignored.
        /// </summary>
        public void Register<W>(string role, W widget, System.Action<W> refresh, System.Func<W, System.Action> hook = null) where W : Object
        {
            if (widget == null) return;
            if (!_roles.TryGetValue(role, out Role r))
            {
                _roles[role] = r = new Role { refresh = o => refresh((W)o) };
            }
            if (r.widgets.ContainsKey(widget)) return;
            r.widgets[widget] = hook?.Invoke(widget);
            refresh(widget);
        }

        public void Deregister(string role, Object widget)
        {
            if (widget != null && _roles.TryGetValue(role, out Role r) && r.widgets.TryGetValue(widget, out System.Action unhook))
            {
                r.widgets.Remove(widget);
                unhook?.Invoke();
            }
        }

        /// <summary>
        /// Pushes the state into every registered widget that still exists.
        /// </summary>
        public void RefreshAll()
        {
            foreach (Role r in _roles.Values)
            {
                foreach (Object widget in new List<Object>(r.widgets.Keys))
                {
                    if (widget != null) r.refresh(widget);
                }
            }
        }

        /// <summary>
        /// Unhooks every widget, used when the owner is disposed.
        /// </summary>
        public void DeregisterAll()
        {
            foreach (Role r in _roles.Values)
            {
                foreach (System.Action unhook in r.widgets.Values) unhook?.Invoke();
                r.widgets.Clear();
            }
        }

        #endregion

        #region Widget kinds

        public void Text(string role, TMP_Text text, System.Func<string> get) =>
            Register(role, text, t => t.text = get());

        /// <summary>
        /// Shows the widget's GameObject while get returns true (indicators, containers).
        /// </summary>
        public void Shown(string role, Component widget, System.Func<bool> get) =>
            Register(role, widget, w => w.gameObject.SetActive(get()));

        public void Shown(string role, GameObject widget, System.Func<bool> get) =>
            Register(role, widget, w => w.SetActive(get()));

        public void Button(string role, Button button, System.Action click, System.Func<bool> interactable = null) =>
            Register(role, button, b => { if (interactable != null) b.interactable = interactable(); }, b =>
            {
                UnityAction action = () => click();
                b.onClick.AddListener(action);
                return () => b.onClick.RemoveListener(action);
            });

        public void Toggle(string role, Toggle toggle, System.Func<bool> get, System.Action<bool> set, System.Func<bool> interactable = null) =>
            Register(role, toggle, t =>
            {
                t.SetIsOnWithoutNotify(get());
                if (interactable != null) t.interactable = interactable();
            }, t =>
            {
                UnityAction<bool> action = v => { set(v); RefreshAll(); };
                t.onValueChanged.AddListener(action);
                return () => t.onValueChanged.RemoveListener(action);
            });

        /// <summary>
        /// An input field edited as text: set receives the text at the end of an edit; the field is
        /// then refreshed, so text that was refused shows the current state again.
        /// </summary>
        public void Input(string role, TMP_InputField field, System.Func<string> get, System.Action<string> set, System.Func<bool> interactable) =>
            Register(role, field, f =>
            {
                f.SetTextWithoutNotify(get());
                f.interactable = interactable();
            }, f =>
            {
                UnityAction<string> action = s => { set(s); RefreshAll(); };
                f.onEndEdit.AddListener(action);
                return () => f.onEndEdit.RemoveListener(action);
            });

        /// <summary>
        /// A slider showing a value in a range. Pointer down and up on an ExtendedSlider bracket a
        /// drag (begin and end of an interactive change).
        /// </summary>
        public void Slider(string role, Slider slider, System.Func<float> get, System.Func<Vector2> range, System.Action<float> set, System.Func<bool> interactable, bool wholeNumbers = false, System.Action begin = null, System.Action end = null) =>
            Register(role, slider, s =>
            {
                Vector2 r = range();
                _pushingRange = true;
                s.wholeNumbers = wholeNumbers;
                s.minValue = r.x;
                s.maxValue = r.y;
                _pushingRange = false;
                s.SetValueWithoutNotify(get());
                s.interactable = interactable();
            }, s =>
            {
                UnityAction<float> changed = v => { if (!_pushingRange) set(v); };
                UnityAction<ExtendedSlider> down = x => begin?.Invoke();
                UnityAction<ExtendedSlider> up = x => { end?.Invoke(); RefreshAll(); };
                s.onValueChanged.AddListener(changed);
                ExtendedSlider extended = s as ExtendedSlider;
                if (extended != null)
                {
                    extended.onPointerDown.AddListener(down);
                    extended.onPointerUp.AddListener(up);
                }
                return () =>
                {
                    s.onValueChanged.RemoveListener(changed);
                    if (extended != null)
                    {
                        extended.onPointerDown.RemoveListener(down);
                        extended.onPointerUp.RemoveListener(up);
                    }
                };
            });

        /// <summary>
        /// A snap-back slider that adjusts a value while it is held: each frame of the drag, apply
        /// receives the deflection (-1 to 1) times the frame time. The frames are counted by a
        /// coroutine on host; begin and end bracket the drag.
        /// </summary>
        public void AdjustSlider(string role, SnapbackSlider slider, MonoBehaviour host, System.Action<float> apply, System.Func<bool> interactable, System.Action begin, System.Action end) =>
            Register(role, slider, s =>
            {
                s.minValue = -1f;
                s.maxValue = 1f;
                s.interactable = interactable();
            }, s =>
            {
                float deflection = 0f;
                bool held = false;
                System.Collections.IEnumerator Adjust()
                {
                    while (held)
                    {
                        if (deflection != 0f) apply(deflection * Time.deltaTime);
                        yield return null;
                    }
                }
                UnityAction<float> changed = v => deflection = v;
                UnityAction<ExtendedSlider> down = x =>
                {
                    if (held) return;
                    held = true;
                    begin();
                    if (host != null) host.StartCoroutine(Adjust());
                };
                UnityAction<ExtendedSlider> up = x =>
                {
                    if (!held) return;
                    held = false;
                    deflection = 0f;
                    end();
                };
                s.onValueChanged.AddListener(changed);
                s.onPointerDown.AddListener(down);
                s.onPointerUp.AddListener(up);
                return () =>
                {
                    up(s);
                    s.onValueChanged.RemoveListener(changed);
                    s.onPointerDown.RemoveListener(down);
                    s.onPointerUp.RemoveListener(up);
                };
            });

        /// <summary>
        /// A dropdown listing choices; the chosen index is handed to set.
        /// </summary>
        public void Dropdown(string role, TMP_Dropdown dropdown, System.Func<List<string>> choices, System.Func<int> index, System.Action<int> set, System.Func<bool> interactable) =>
            Register(role, dropdown, d =>
            {
                d.ClearOptions();
                d.AddOptions(choices());
                d.SetValueWithoutNotify(Mathf.Max(0, index()));
                d.interactable = interactable();
            }, d =>
            {
                UnityAction<int> action = i => { set(i); RefreshAll(); };
                d.onValueChanged.AddListener(action);
                return () => d.onValueChanged.RemoveListener(action);
            });

        #endregion

        #region Number text

        public static string Format(float value, int decimals) => value.ToString("F" + Mathf.Max(0, decimals), CultureInfo.InvariantCulture);

        public static bool TryParse(string text, out float value) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// The stored form of several floats: "a,b,c" with round-trip precision.
        /// </summary>
        public static string JoinFloats(params float[] values) =>
            string.Join(",", System.Array.ConvertAll(values, f => f.ToString("R", CultureInfo.InvariantCulture)));

        /// <summary>
        /// Reads count floats written by JoinFloats; null when the text is not that.
        /// </summary>
        public static float[] SplitFloats(string text, int count)
        {
            string[] parts = text.Split(',');
            if (parts.Length != count) return null;
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
            {
                if (!TryParse(parts[i], out values[i])) return null;
            }
            return values;
        }

        #endregion
    }
}
