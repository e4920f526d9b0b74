/*
 * Binds one channel of the color picker, chosen by type, to a one-dimensional slider. Picker RGBA
 * changes feed ColorChanged and HSV changes feed HSVChanged, and each acts only for the channels
 * it covers. User moves go back to the picker through AssignColor with the same type. Both pointer
 * press/release and the slider's move begin/end events report drag begin and end to the picker.
 * Awake seeds the slider from the picker before subscribing, and OnDestroy removes the listeners
 * Awake added.
 */
using UnityEngine;
using UnityEngine.UI;
using UltimateUtilities;

namespace UltimateUtilities
{
    [RequireComponent(typeof(ExtendedSlider))]
    public class ColorSlider : MonoBehaviour
    {
        [SerializeField]
        protected ColorPicker colorPicker;
        public ColorPicker.ColorValues type;
        protected ExtendedSlider slider;

        protected virtual void ColorChanged(Color newColor)
        {
            // Hue, Saturation and Value types pass through here unchanged; HSVChanged updates
            // them.
            switch (type)
            {
                case ColorPicker.ColorValues.R:
                    slider.SetValueWithoutNotify(newColor.r);
                    break;
                case ColorPicker.ColorValues.G:
                    slider.SetValueWithoutNotify(newColor.g);
                    break;
                case ColorPicker.ColorValues.B:
                    slider.SetValueWithoutNotify(newColor.b);
                    break;
                case ColorPicker.ColorValues.A:
                    slider.SetValueWithoutNotify(newColor.a);
                    break;
            }
        }
        protected virtual void HSVChanged(float hue, float saturation, float value)
        {
            // R, G, B and A types are ignored here; ColorChanged updates them.
            switch (type)
            {
                case ColorPicker.ColorValues.Hue:
                    slider.SetValueWithoutNotify(hue);
                    break;
                case ColorPicker.ColorValues.Saturation:
                    slider.SetValueWithoutNotify(saturation);
                    break;
                case ColorPicker.ColorValues.Value:
                    slider.SetValueWithoutNotify(value);
                    break;
            }
        }
        protected virtual void SliderChanged(float value)
        {
            // With no picker assigned, slider moves are dropped.
            colorPicker?.AssignColor(type, value);
        }

        protected virtual void InteractableChanged(bool value)
        {
            slider.interactable = value;
        }

        protected virtual void Awake()
        {
            slider = GetComponent<ExtendedSlider>();
            if (colorPicker != null)
            {
                // Both seeding calls run because only one of them acts for a given type; for
                // example, a Hue slider ignores ColorChanged and takes its value from H.
                ColorChanged(colorPicker.CurrentColor);
                HSVChanged(colorPicker.H, colorPicker.S, colorPicker.V);
                colorPicker.OnInteractableChanged.AddListener(InteractableChanged);
                colorPicker.OnValueChangedForUI.AddListener(ColorChanged);
                colorPicker.OnHSVChangedForUI.AddListener(HSVChanged);
                // Copies the picker's current interactable state once; later changes arrive
                // through InteractableChanged.
                slider.interactable = colorPicker.Interactable;
                slider.onValueChanged.AddListener(SliderChanged);
                slider.onPointerDown.AddListener(colorPicker.RegisterBeginDrag);
                slider.onPointerUp.AddListener(colorPicker.RegisterEndDrag);
                slider.onMoveBegin.AddListener(colorPicker.RegisterBeginDrag);
                slider.onMoveEnd.AddListener(colorPicker.RegisterEndDrag);
            }
        }

        protected virtual void OnDestroy()
        {
            if (colorPicker != null)
            {
                colorPicker.OnInteractableChanged.RemoveListener(InteractableChanged);
                colorPicker.OnValueChangedForUI.RemoveListener(ColorChanged);
                colorPicker.OnHSVChangedForUI.RemoveListener(HSVChanged);
                slider.onValueChanged.RemoveListener(SliderChanged);
                slider.onPointerDown.RemoveListener(colorPicker.RegisterBeginDrag);
                slider.onPointerUp.RemoveListener(colorPicker.RegisterEndDrag);
                slider.onMoveBegin.RemoveListener(colorPicker.RegisterBeginDrag);
                slider.onMoveEnd.RemoveListener(colorPicker.RegisterEndDrag);
            }
        }
    }
}
