using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UltimateUtilities
{
    /// <summary>
    /// The model behind a set of colour widgets: one colour held as RGBA and as HSV, kept in step.
    /// Widgets write channel edits with AssignColor/AssignSV and follow the ForUI events; the owner
    /// (e.g. a colour param) sets CurrentColor and listens to OnColorChanged and the drag events.
    /// </summary>
    public class ColorPicker : MonoBehaviour
    {
        #region Types

        public enum ColorValues
        {
            R,
            G,
            B,
            A,
            Hue,
            Saturation,
            Value
        }

        #endregion

        #region Fields

        [SerializeField]
        protected Color color = Color.white;
        [SerializeField]
        protected bool interactable = true;
        protected float h, s, v = 1f;

        /// <summary>
        /// Raised with the new colour on every change, for the widgets.
        /// </summary>
        public UnityEvent<Color> OnValueChangedForUI = new UnityEvent<Color>();
        /// <summary>
        /// Raised with (hue, saturation, value) on every change, for the widgets.
        /// </summary>
        public UnityEvent<float, float, float> OnHSVChangedForUI = new UnityEvent<float, float, float>();
        public UnityEvent<bool> OnInteractableChanged = new UnityEvent<bool>();
        /// <summary>
        /// Raised with the new colour when a widget edits it (not when CurrentColor is set).
        /// </summary>
        public UnityEvent<Color> OnColorChanged = new UnityEvent<Color>();
        /// <summary>
        /// Raised when a widget drag (or keyboard move) starts and ends, so edits can be grouped.
        /// </summary>
        public UnityEvent OnDragBegin = new UnityEvent();
        public UnityEvent OnDragEnd = new UnityEvent();

        #endregion

        #region Properties

        /// <summary>
        /// The colour. Setting it updates HSV and the widgets, and does not raise OnColorChanged.
        /// </summary>
        public Color CurrentColor
        {
            get { return color; }
            set
            {
                SetRGB(value);
                NotifyUI();
            }
        }

        public float H { get { return h; } }
        public float S { get { return s; } }
        public float V { get { return v; } }

        public bool Interactable
        {
            get { return interactable; }
            set
            {
                if (interactable != value)
                {
                    interactable = value;
                    OnInteractableChanged.Invoke(value);
                }
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// Sets one RGBA or HSV channel (0..1) and updates the others to match.
        /// </summary>
        public void AssignColor(ColorValues type, float value)
        {
            Color c = color;
            switch (type)
            {
                case ColorValues.R: c.r = value; break;
                case ColorValues.G: c.g = value; break;
                case ColorValues.B: c.b = value; break;
                case ColorValues.A: c.a = value; break;
                case ColorValues.Hue: SetHSV(value, s, v); break;
                case ColorValues.Saturation: SetHSV(h, value, v); break;
                case ColorValues.Value: SetHSV(h, s, value); break;
            }
            if (type <= ColorValues.A)
                SetRGB(c);
            Edited();
        }

        /// <summary>
        /// Sets saturation and value together, keeping the hue.
        /// </summary>
        public void AssignSV(float saturation, float value)
        {
            SetHSV(h, saturation, value);
            Edited();
        }

        public void RegisterBeginDrag(Selectable sender)
        {
            OnDragBegin.Invoke();
        }

        public void RegisterEndDrag(Selectable sender)
        {
            OnDragEnd.Invoke();
        }

        #endregion

        #region Internal

        protected virtual void Awake()
        {
            SetRGB(color);
        }

        protected void Edited()
        {
            NotifyUI();
            OnColorChanged.Invoke(color);
        }

        protected void NotifyUI()
        {
            OnValueChangedForUI.Invoke(color);
            OnHSVChangedForUI.Invoke(h, s, v);
        }

        protected void SetHSV(float hue, float saturation, float value)
        {
            h = hue;
            s = saturation;
            v = value;
            Color c = Color.HSVToRGB(h, s, v);
            c.a = color.a;
            color = c;
        }

        /// <summary>
        /// Sets the colour and works out HSV; a grey keeps the hue (and a black the saturation) it had.
        /// </summary>
        protected void SetRGB(Color c)
        {
            color = c;
            float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            float delta = max - Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            v = max;
            if (max <= 0f)
                return;
            s = delta / max;
            if (delta <= 0f)
                return;
            float hue = max == c.r ? (c.g - c.b) / delta : max == c.g ? 2f + (c.b - c.r) / delta : 4f + (c.r - c.g) / delta;
            hue /= 6f;
            h = hue < 0f ? hue + 1f : hue;
        }

        #endregion
    }
}
