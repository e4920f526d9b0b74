/*
 * Exposes a FigureLODControl through three params: auto mode, the LOD level and the highest LOD
 * that auto mode may use. Each param's listener writes its value straight into the control. While
 * auto mode is on, the LOD level param is locked, and Update copies the control's current lod into
 * it every frame so the UI shows the level that was chosen automatically. Awake fills in the
 * control from the same GameObject if none was assigned, before base.Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UltimateCore;


namespace SOLVEREN
{
    public class FigureLODControlControllablesSet : ControllablesSet
    {
        public FigureLODControl figureLODControl;

        protected ParamBool autoParam;
        protected ParamInt lodLevelParam;
        protected ParamInt maxAutoLODParam;

        protected override List<Controllable> InitControllables()
        {
            var controllables = new List<Controllable>();

            autoParam = new ParamBool(this, "auto", "Auto", "Auto", figureLODControl.autoMode);
            autoParam.OnValueChanged.AddListener((p) => {
                figureLODControl.autoMode = p.Value;
                // Manual LOD editing is locked whenever auto mode is on and unlocked when it is
                // turned off.
                lodLevelParam.SetInteractable(!figureLODControl.autoMode);
            });
            controllables.Add(autoParam);

            lodLevelParam = new ParamInt(this, "lodLevel", "LOD Level", "LOD Level", figureLODControl.lod);
            lodLevelParam.SetInteractable(!figureLODControl.autoMode);
            lodLevelParam.Min = 0;
            // The range covers the indices of lodConfigurations; for example, 4 configurations
            // give levels 0 to 3.
            lodLevelParam.Max = figureLODControl.lodConfigurations.Length - 1;
            lodLevelParam.Constrained = true;
            lodLevelParam.OnValueChanged.AddListener((p) => {
                figureLODControl.lod = p.Value;
            });
            controllables.Add(lodLevelParam);

            // On init this overwrites whatever maxAutoLOD the control already had with the highest
            // index, so with 4 configurations the param starts at 3 and is limited to the range 1
            // to 3.
            var maxAutoLOD = figureLODControl.lodConfigurations.Length - 1;
            figureLODControl.maxAutoLOD = maxAutoLOD;
            maxAutoLODParam = new ParamInt(this, "maxAutoLOD", "Max Auto LOD", "Max Auto LOD", maxAutoLOD);
            maxAutoLODParam.Min = 1;
            maxAutoLODParam.Max = maxAutoLOD;
            maxAutoLODParam.Constrained = true;
            maxAutoLODParam.OnValueChanged.AddListener((p) => {
                figureLODControl.maxAutoLOD = p.Value;
            });
            controllables.Add(maxAutoLODParam);

            return controllables;
        }

        protected void Update()
        {
            // Auto mode makes the control the source of the LOD level; when auto is off, the param
            // drives the control through its listener instead.
            if (autoParam.Value)
            {
                lodLevelParam.Value = figureLODControl.lod;
            }
        }

        public override void Awake()
        {
            // awakeCalled keeps repeated Awake calls from running the lookup and the base setup a
            // second time.
            if (!awakeCalled)
            {
                if (figureLODControl == null)
                {
                    figureLODControl = GetComponent<FigureLODControl>();
                }
                base.Awake();
            }
        }
    }
}
