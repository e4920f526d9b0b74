/*
 * Draws a saturation/value square for the picker's current hue into a RawImage and keeps a
 * two-axis slider in step with the picker. Picker HSV updates move the slider's X (saturation) and
 * Y (value), and they rebuild the texture only when the hue changes. Slider moves go back to the
 * picker through AssignSV. In play mode, textures come from a shared cache keyed by hue and size;
 * in edit mode, each rebuild destroys and replaces the previous texture. Awake wires the listeners
 * and OnDestroy removes the same set.
 */
using UnityEngine;
using UnityEngine.UI;
using UltimateUtilities;

namespace UltimateUtilities
{
    [RequireComponent(typeof(TwoDSlider))]
    [RequireComponent(typeof(RawImage))]
    [ExecuteInEditMode()]
    public class ColorSVTwoDSlider : MonoBehaviour
    {
        public ColorPicker colorPicker;
        protected TwoDSlider slider;
        protected int size = 256;
        /// <summary>
        /// Starts at -1, which is outside the 0–1 hue range, so the first HSVChanged call always
        /// rebuilds the texture.
        /// </summary>
        protected float lastH = -1;

        protected RawImage image;

        protected virtual void HSVChanged(float hue, float saturation, float value)
        {
            // Saturation and value changes leave the square's pixels unchanged; only a new hue
            // needs a new texture.
            if (lastH != hue)
            {
                lastH = hue;
                RegenerateSVTexture();
            }
            slider.SetValueXWithoutNotify(saturation);
            slider.SetValueYWithoutNotify(value);
        }
        protected virtual void SliderChanged(float x, float y)
        {
            colorPicker?.AssignSV(x, y);
        }

        protected virtual void InteractableChanged(bool value)
        {
            slider.interactable = value;
        }

        protected virtual Texture2D GenerateSVTexture(float h)
        {
            Texture2D texture = new Texture2D(size, size) { hideFlags = HideFlags.HideAndDontSave };

            // Each outer pass fills one column. Column i holds saturation i/size and row j holds
            // value j/size, so with size 256, column 128 has saturation 0.5 and row 0 (the bottom
            // row) has value 0.
            for (int i = 0; i < size; i++)
            {
                Color32[] array = new Color32[size];
                for (int j = 0; j < size; j++)
                {
                    array[j] = Color.HSVToRGB(h, (float)i / size, (float)j / size);
                }
                texture.SetPixels32(i, 0, 1, size, array);
            }
            texture.Apply();
            return texture;
        }
        protected virtual void RegenerateSVTexture()
        {
            float currentH = colorPicker != null ? colorPicker.H : 0;
            Texture2D texture = null;
            if (Application.isPlaying)
            {
                string name = "SaturationAndValueRange_For_Hue_" + currentH + "_Size_" + size + "x" + size;
                texture = GeneratedTextureCache.GetTexture(name);
                if (texture == null)
                {
                    texture = GenerateSVTexture(currentH);
                    GeneratedTextureCache.CacheTexture(name, texture);
                }
            }
            else
            {
                // Edit-mode textures are never cached, so the previous one is freed here before it
                // is replaced.
                if (image.texture != null)
                {
                    DestroyImmediate(image.texture);
                }
                texture = GenerateSVTexture(currentH);
            }
            image.texture = texture;
        }

        protected virtual void Awake()
        {
            image = GetComponent<RawImage>();
            slider = GetComponent<TwoDSlider>();
            RegenerateSVTexture();
            if (colorPicker != null)
            {
                HSVChanged(colorPicker.H, colorPicker.S, colorPicker.V);
                colorPicker.OnInteractableChanged.AddListener(InteractableChanged);
                colorPicker.OnHSVChangedForUI.AddListener(HSVChanged);
                slider.interactable = colorPicker.Interactable;
                slider.onValueChanged.AddListener(SliderChanged);
                slider.onPointerDown.AddListener(colorPicker.RegisterBeginDrag);
                slider.onPointerUp.AddListener(colorPicker.RegisterEndDrag);
            }
        }
        protected virtual void OnDestroy()
        {
            // In play mode the texture belongs to the cache and may be handed to other sliders
            // with the same name, so it is only destroyed when it was built in edit mode.
            if (Application.isPlaying == false && image.texture != null)
            {
                DestroyImmediate(image.texture);
            }
            if (colorPicker != null)
            {
                colorPicker.OnInteractableChanged.RemoveListener(InteractableChanged);
                colorPicker.OnHSVChangedForUI.RemoveListener(HSVChanged);
                slider.onValueChanged.RemoveListener(SliderChanged);
                slider.onPointerDown.RemoveListener(colorPicker.RegisterBeginDrag);
                slider.onPointerUp.RemoveListener(colorPicker.RegisterEndDrag);
            }
        }
    }
}
