/*
 * Mirrors blend shape values from a source UltimateSkinnedMeshRenderer onto a target one. Shapes
 * are paired when their names match after each side's prefix is stripped. Each target shape starts
 * at its source's current value, and a handler on the source shape's SetValueChanged copies every
 * later value. Pairing only happens in play mode: it is built on enable and rebuilt whenever
 * either renderer raises blendShapesListChanged. OnDisable unsubscribes from both renderers and
 * detaches every handler.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateSkin
{
    [ExecuteInEditMode]
    public class BlendShapeFollow : MonoBehaviour
    {
        public UltimateSkinnedMeshRenderer followFrom;
        public string followFromBlendShapePrefix;
        public UltimateSkinnedMeshRenderer followTo;
        public string followToBlendShapePrefix;

        /// <summary>
        /// Keeps the exact delegate added to shape1, because an anonymous handler can only be
        /// removed with that same instance.
        /// </summary>
        protected class UltimateBlendShapePair
        {
            public UltimateBlendShape shape1;
            public UltimateBlendShape shape2;
            public UltimateBlendShape.SetValueChangedDelegate setValueChanged;
        }
        protected List<UltimateBlendShapePair> blendShapesPairs;

        /// <summary>
        /// Detaches each stored handler before clearing, so a rebuild leaves no old handler still
        /// copying values. On the first call it creates the list, which
        /// SetupBlendShapesPairsRuntime needs before its Add calls.
        /// </summary>
        protected void ClearBlendShapePairsRuntime()
        {
            if (blendShapesPairs != null)
            {
                foreach (var p in blendShapesPairs)
                {
                    p.shape1.SetValueChanged -= p.setValueChanged;
                }
                blendShapesPairs.Clear();
            }
            else
            { 
                blendShapesPairs = new List<UltimateBlendShapePair>();
            }
        }

        protected void SetupBlendShapesPairsRuntime()
        {
            // If either renderer or its blendShapes is null, nothing is rebuilt and the existing
            // pairs remain.
            if (followFrom != null && followTo != null && followFrom.blendShapes != null && followTo.blendShapes != null)
            {
                ClearBlendShapePairsRuntime();
                Dictionary<string, UltimateBlendShape> blendShapesDictionary1 = new Dictionary<string, UltimateBlendShape>();
                var blendShapes1 = followFrom.GetBlendShapes();
                foreach (var s in blendShapes1)
                {
                    string name = s.Name;
                    if (followFromBlendShapePrefix != null && followFromBlendShapePrefix != "")
                    {
                        // Replace removes every occurrence, not only a leading one: with prefix
                        // "A_", "A_Smile" becomes "Smile" and "B_A_Smile" becomes "B_Smile".
                        name = name.Replace(followFromBlendShapePrefix, "");
                    }
                    // When two source shapes strip to the same name, the first one wins.
                    if (!blendShapesDictionary1.ContainsKey(name))
                    {
                        blendShapesDictionary1.Add(name, s);
                    }
                }
                var blendShapes2 = followTo.GetBlendShapes();
                foreach (var s in blendShapes2)
                {
                    string name = s.Name;
                    if (followToBlendShapePrefix != null && followToBlendShapePrefix != "")
                    {
                        name = name.Replace(followToBlendShapePrefix, "");
                    }
                    // Target shapes with no matching source are left alone, while several target
                    // shapes that strip to one name all follow that single source.
                    if (blendShapesDictionary1.TryGetValue(name, out UltimateBlendShape shape1))
                    {
                        var p = new UltimateBlendShapePair();
                        p.shape1 = shape1;
                        p.shape2 = s;
                        // Copies the current value at once, so the target matches before any
                        // change event fires.
                        p.shape2.SetValue = p.shape1.SetValue;
                        // The closure captures this p, so each handler writes only to its own
                        // pair's target.
                        p.setValueChanged = delegate (UltimateBlendShape shape, float newValue)
                        {
                            p.shape2.SetValue = newValue;
                        };
                        blendShapesPairs.Add(p);
                        shape1.SetValueChanged += p.setValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the blendShapesListChanged signature; it ignores which renderer changed and
        /// rebuilds every pair.
        /// </summary>
        protected void SyncBlendShapes(UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer)
        {
            SetupBlendShapesPairsRuntime();
        }

        protected void OnEnable()
        {
            // Runs in edit mode as well because of ExecuteInEditMode, so followTo falls back to
            // this GameObject's renderer there too.
            if (followTo == null)
            {
                followTo = GetComponent<UltimateSkinnedMeshRenderer>();
            }
            // In edit mode nothing is subscribed and no pairs are built.
            if (Application.isPlaying)
            {
                if (followFrom != null)
                {
                    followFrom.blendShapesListChanged += SyncBlendShapes;
                }
                if (followTo != null)
                {
                    followTo.blendShapesListChanged += SyncBlendShapes;
                }
                SetupBlendShapesPairsRuntime();
            }
        }

        protected void OnDisable()
        {
            if (Application.isPlaying)
            {
                if (followFrom != null)
                {
                    followFrom.blendShapesListChanged -= SyncBlendShapes;
                }
                if (followTo != null)
                {
                    followTo.blendShapesListChanged -= SyncBlendShapes;
                }
                ClearBlendShapePairsRuntime();
            }
        }
    }
}
