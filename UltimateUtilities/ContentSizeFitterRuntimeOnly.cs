/*
 * A ContentSizeFitter that resizes only in play mode; in the editor both layout passes are
 * skipped, so the authored size is left alone.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UltimateUtilities
{
    public class ContentSizeFitterRuntimeOnly : ContentSizeFitter
    {
        public override void SetLayoutHorizontal()
        {
            if (Application.isPlaying)
            {
                base.SetLayoutHorizontal();
            }
        }
        public override void SetLayoutVertical()
        {
            if (Application.isPlaying)
            {
                base.SetLayoutVertical();
            }
        }
    }
}
