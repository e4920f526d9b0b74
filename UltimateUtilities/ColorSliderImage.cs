/*
 * Paints the gradient behind a single-channel color slider into a RawImage as a strip one pixel
 * thick. The type picks the channel being swept, and the other channels come from the picker's
 * current color or HSV. The direction sets both the strip's orientation and which end holds the
 * low value. Picker color and HSV events trigger rebuilds, but only for types whose gradient
 * depends on the other channels. In play mode, strips are shared through a cache keyed by every
 * input that affects the pixels; in edit mode, each rebuild destroys the old strip and makes a new
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using UltimateUtilities;

namespace UltimateUtilities
{
    [RequireComponent(typeof(RawImage))]
    [ExecuteInEditMode()]
    public class ColorSliderImage : MonoBehaviour
    {
        public ColorPicker colorPicker;
        public ColorPicker.ColorValues type;
        public Slider.Direction direction;
        /// <summary>
        /// Number of pixels along the strip; the gradient runs from 0 at index 0 to exactly 1 at
        /// index size-1.
        /// </summary>
        protected int size = 256;
        protected RawImage image;

        protected virtual void ColorChanged(Color newColor)
        {
            // A and Hue are left out because their gradients do not use the picker's current
            // color, so they never need rebuilding after the first build.
            switch (type)
            {
                case ColorPicker.ColorValues.R:
                case ColorPicker.ColorValues.G:
                case ColorPicker.ColorValues.B:
                case ColorPicker.ColorValues.Saturation:
                case ColorPicker.ColorValues.Value:
                    RegenerateTexture();
                    break;
            }
        }
        protected virtual void HSVChanged(float hue, float saturation, float value)
        {
            switch (type)
            {
                case ColorPicker.ColorValues.R:
                case ColorPicker.ColorValues.G:
                case ColorPicker.ColorValues.B:
                case ColorPicker.ColorValues.Saturation:
                case ColorPicker.ColorValues.Value:
                    RegenerateTexture();
                    break;
            }
        }

        protected virtual Texture2D GenerateTexture()
        {
            // Without a picker, black and a hue, saturation and value of 0 are used as the fixed
            // channels.
            Color currentColor = colorPicker != null ? colorPicker.CurrentColor : Color.black;
            float currentH = colorPicker != null ? colorPicker.H : 0;
            float currentS = colorPicker != null ? colorPicker.S : 0;
            float currentV = colorPicker != null ? colorPicker.V : 0;
            // Only BottomToTop and TopToBottom are vertical. TopToBottom and RightToLeft run from
            // high to low, so the strip is filled backwards.
            bool vertical = direction == Slider.Direction.BottomToTop || direction == Slider.Direction.TopToBottom;
            bool inverted = direction == Slider.Direction.TopToBottom || direction == Slider.Direction.RightToLeft;
            Texture2D result = vertical ? new Texture2D(1, size) { hideFlags = HideFlags.HideAndDontSave } : new Texture2D(size, 1) { hideFlags = HideFlags.HideAndDontSave };
            result.hideFlags = HideFlags.HideAndDontSave;
            Color32[] colors = new Color32[size];
            // Dividing by size-1 rather than size makes the last pixel reach 1: with size 256, i =
            // 255 gives 255/255 = 1.
            int sizeIndex = size - 1;

            switch (type)
            {
                case ColorPicker.ColorValues.R:
                    for (int i = 0; i < size; i++)
                    {
                        // Inverted strips write pixel i to the mirrored slot, so with size 256,
                        // value 0 lands at index 255 and value 1 at index 0.
                        colors[inverted ? sizeIndex - i : i] = new Color((float)i / sizeIndex, currentColor.g, currentColor.b, 1f);
                    }
                    break;
                case ColorPicker.ColorValues.G:
                    for (int i = 0; i < size; i++)
                    {
                        colors[inverted ? sizeIndex - i : i] = new Color(currentColor.r, (float)i / sizeIndex, currentColor.b, 1f);
                    }
                    break;
                case ColorPicker.ColorValues.B:
                    for (int i = 0; i < size; i++)
                    {
                        colors[inverted ? sizeIndex - i : i] = new Color(currentColor.r, currentColor.g, (float)i / sizeIndex, 1f);
                    }
                    break;
                case ColorPicker.ColorValues.A:
                    for (int i = 0; i < size; i++)
                    {
                        // Alpha is shown as a fully opaque grey ramp from black to white, because
                        // the Color constructor without an alpha argument uses 1.
                        float value = (float)i / sizeIndex;
                        colors[inverted ? sizeIndex - i : i] = new Color(value, value, value);
                    }
                    break;
                case ColorPicker.ColorValues.Hue:
                    for (int i = 0; i < size; i++)
                    {
                        // Hue sweeps the full circle at full saturation and value, independent of
                        // the picker.
                        colors[inverted ? sizeIndex - i : i] = Color.HSVToRGB((float)i / sizeIndex, 1f, 1f);
                    }
                    break;
                case ColorPicker.ColorValues.Saturation:
                    for (int i = 0; i < size; i++)
                    {
                        colors[inverted ? sizeIndex - i : i] = Color.HSVToRGB(currentH, (float)i / sizeIndex, currentV);
                    }
                    break;
                case ColorPicker.ColorValues.Value:
                    for (int i = 0; i < size; i++)
                    {
                        colors[inverted ? sizeIndex - i : i] = Color.HSVToRGB(currentH, currentS, (float)i / sizeIndex);
                    }
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(type));
            }

            // A 1×size texture and a size×1 texture both hold exactly size pixels, so the same
            // array fills either orientation.
            result.SetPixels32(colors);
            result.Apply();
            return result;
        }
        protected virtual void RegenerateTexture()
        {
            Texture2D texture = null;
            if (Application.isPlaying)
            {
                // These reads mirror GenerateTexture, so the cache name is built from the same
                // inputs the pixels come from.
                Color currentColor = colorPicker != null ? colorPicker.CurrentColor : Color.black;
                float currentH = colorPicker != null ? colorPicker.H : 0;
                float currentS = colorPicker != null ? colorPicker.S : 0;
                float currentV = colorPicker != null ? colorPicker.V : 0;

                string name;
                switch (type)
                {
                    case ColorPicker.ColorValues.R:
                        // The name holds only the channels the gradient depends on. A red strip
                        // ignores the current red, so all colors sharing green and blue reuse one
                        // texture.
                        name = "RedRange_For_G_" + currentColor.g + "_B_" + currentColor.b;
                        break;
                    case ColorPicker.ColorValues.G:
                        name = "GreenRange_For_R_" + currentColor.r + "_B_" + currentColor.b;
                        break;
                    case ColorPicker.ColorValues.B:
                        name = "BlueRange_For_R_" + currentColor.r + "_G_" + currentColor.g;
                        break;
                    case ColorPicker.ColorValues.A:
                        name = "AlphaRange";
                        break;
                    case ColorPicker.ColorValues.Hue:
                        name = "HueRange";
                        break;
                    case ColorPicker.ColorValues.Saturation:
                        name = "SaturationRange_For_Hue_" + currentH + "_Value_" + currentV;
                        break;
                    case ColorPicker.ColorValues.Value:
                        name = "ValueRange_For_Hue_" + currentH + "_Saturation_" + currentS;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(type));
                }

                // Orientation and inversion change the pixel layout, so they are part of the name
                // and keep differently shaped strips apart.
                bool vertical = direction == Slider.Direction.BottomToTop || direction == Slider.Direction.TopToBottom;
                bool inverted = direction == Slider.Direction.TopToBottom || direction == Slider.Direction.RightToLeft;
                if (vertical)
                {
                    name += "_Size_1x" + size;
                }
                else
                {
                    name += "_Size_" + size + "x1";
                }
                if (inverted)
                {
                    name += "_Inverted";
                }

                texture = GeneratedTextureCache.GetTexture(name);
                if (texture == null)
                {
                    texture = GenerateTexture();
                    GeneratedTextureCache.CacheTexture(name, texture);
                }
            }
            else
            {
                // HideAndDontSave textures are not freed by Unity's unused-asset unloading, so the
                // edit-mode strip is destroyed before a new one is made.
                if (image.texture != null)
                {
                    DestroyImmediate(image.texture);
                }
                texture = GenerateTexture();
            }
            image.texture = texture;
        }

        protected virtual void Awake()
        {
            image = GetComponent<RawImage>();
            // The first texture is built before subscribing, so A and Hue strips, which ignore
            // later events, still get drawn.
            RegenerateTexture();
            if (colorPicker != null)
            {
                colorPicker.OnValueChangedForUI.AddListener(ColorChanged);
                colorPicker.OnHSVChangedForUI.AddListener(HSVChanged);
            }
        }
        protected virtual void OnDestroy()
        {
            if (colorPicker != null)
            {
                colorPicker.OnValueChangedForUI.RemoveListener(ColorChanged);
                colorPicker.OnHSVChangedForUI.RemoveListener(HSVChanged);
            }
        }
    }
}
