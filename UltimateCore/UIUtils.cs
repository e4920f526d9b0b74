using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// Keeps sets of registered widgets that all show one value: a widget added to a set is shown
    /// the value at once, and every widget of a set can be given a new value together.
    /// </summary>
    public static class UIUtils
    {
        #region Texts
        /// <summary>
        /// Creates the set on first use, adds the text and writes the value into it.
        /// </summary>
        public static void RegisterText(ref HashSet<TMP_Text> set, TMP_Text text, string value)
        {
            set ??= new HashSet<TMP_Text>();
            set.Add(text);
            text.text = value;
        }

        /// <summary>
        /// The text keeps what it shows. A set never registered into (null) holds nothing to remove.
        /// </summary>
        public static void DeregisterText(HashSet<TMP_Text> set, TMP_Text text)
        {
            set?.Remove(text);
        }
        #endregion

        #region Raw images
        public static void RegisterRawImage(ref HashSet<RawImage> set, RawImage image, Texture2D texture)
        {
            set ??= new HashSet<RawImage>();
            set.Add(image);
            image.texture = texture;
        }

        public static void DeregisterRawImage(HashSet<RawImage> set, RawImage image)
        {
            set?.Remove(image);
        }

        /// <summary>
        /// Gives every registered image that still exists the texture, e.g. once a load finishes.
        /// </summary>
        public static void SetRawImagesTexture(HashSet<RawImage> set, Texture2D texture)
        {
            if (set == null)
            {
                return;
            }
            foreach (RawImage image in set)
            {
                if (image != null)
                {
                    image.texture = texture;
                }
            }
        }
        #endregion
    }
}
