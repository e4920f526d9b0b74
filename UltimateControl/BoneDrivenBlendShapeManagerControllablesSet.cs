/*
 * Builds controls for a bone-driven blend shape manager, looking it up on the same GameObject if
 * none is assigned. It creates a global enable toggle and strength, then an enable toggle and
 * strength for each shape of every node. Each parameter's value-changed listener writes straight
 * to the manager or shape it was created from. Changes made on the manager side are not read back
 * here.
 */
using System.Collections.Generic;
using UltimateCore;
using UltimateUtilities;
using UltimateSkin;

namespace UltimateControl
{
    public class BoneDrivenBlendShapeManagerControllablesSet : ControllablesSet
    {
        public BoneDrivenBlendShapeManager boneDrivenBlendShapeManager;

        protected override List<Controllable> InitControllables()
        {
            List<Controllable> cl = new List<Controllable>();

            if (boneDrivenBlendShapeManager == null)
            {
                // If no manager is found here either, an empty list is returned.
                boneDrivenBlendShapeManager = GetComponent<BoneDrivenBlendShapeManager>();
            }

            if (boneDrivenBlendShapeManager != null)
            {
                ParamBool b = new ParamBool(this, "Enabled", "Enabled", "Enabled", boneDrivenBlendShapeManager.BlendShapesEnabled);
                b.OnValueChanged.AddListener((param) => { boneDrivenBlendShapeManager.BlendShapesEnabled = param.Value; });
                cl.Add(b);

                ParamFloat f = new ParamFloat(this, "Strength", "Strength", "Strength", boneDrivenBlendShapeManager.Strength, 2);
                f.OnValueChanged.AddListener((param) => { boneDrivenBlendShapeManager.Strength = param.Value; });
                cl.Add(f);

                foreach(MultiGameObjectNode mgon in boneDrivenBlendShapeManager.nodes)
                {
                    // The cast throws InvalidCastException for any node that is not a
                    // BoneDrivenBlendShapeNode.
                    BoneDrivenBlendShapeNode bd = (BoneDrivenBlendShapeNode)mgon;
                    foreach (BoneDrivenBlendShapeNodeShape shape in bd.boneDrivenBlendShapeNodeShapes)
                    {
                        // Every shape's parameters reuse the ids "NodeEnabled" and "Strength", the
                        // latter also used by the global strength parameter. The shape's
                        // BlendShapeName is passed as the final argument.
                        ParamBool nameB = new ParamBool(this, "NodeEnabled", "NodeEnabled", "NodeEnabled", shape.Enabled, shape.BlendShapeName);
                        // The foreach variable is fresh on each iteration, so each listener
                        // updates its own shape.
                        nameB.OnValueChanged.AddListener((param) => { shape.Enabled = param.Value; });
                        cl.Add(nameB);

                        ParamFloat nameP = new ParamFloat(this, "Strength", "BlendShapeStrength", "Strength", shape.Strength, 2, shape.BlendShapeName);
                        nameP.OnValueChanged.AddListener((p) => { shape.Strength = p.Value; });
                        cl.Add(nameP);
                    }
                }
            }

            return cl;
        }

        /// <summary>
        /// Unity's Reset callback gives a default id only if none is set.
        /// </summary>
        protected virtual void Reset()
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = "BoneDrivenBlendShapeManager";
            }
        }
    }
}
