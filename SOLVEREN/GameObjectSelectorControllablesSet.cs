/*
 * Wraps a GameObjectSelector in UI controls: a read-only description, a chooser over the choices'
 * GameObject names, next and previous actions, rotation and auto-rotation. The enabled param of
 * each choice's ControllablesSetContainer is made never interactable, so a choice is enabled only
 * when it is selected. Every switch turns off the outgoing container, changes the selection and
 * then turns on the incoming one. Update copies the selector's rotation into the rotation param
 * every frame, so auto-rotation shows in the UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UltimateCore;


namespace SOLVEREN
{
    public class GameObjectSelectorControllablesSet : ControllablesSet
    {
        public GameObjectSelector gameObjectSelector;

        protected ParamFloat rotationParam;

        /// <summary>
        /// Always acts on whatever is selected at the moment of the call, which is why callers run
        /// it once before switching and once after. Selections without a container or enabled param
        /// are left alone.
        /// </summary>
        protected void SetCurrentContainerEnabled(bool enabled)
        {
            var container = gameObjectSelector.CurrentSelection.gameObject.GetComponent<ControllablesSetContainer>();
            if (container != null)
            {
                var enabledParam = container.EnabledParam;
                if (enabledParam != null)
                {
                    enabledParam.Value = enabled;
                }
            }
        }

        protected override List<Controllable> InitControllables()
        {
            var controllables = new List<Controllable>();

            // Disable all machine controls - control only through UI
            foreach (var choice in gameObjectSelector.choices)
            {
                var container = choice.gameObject.GetComponent<ControllablesSetContainer>();
                if (container != null)
                {
                    // Calls Awake here so the container's params exist before EnabledParam is
                    // read, even if that object has not been awakened yet.
                    container.Awake();
                    var enabledParam = container.EnabledParam;
                    if (enabledParam != null)
                    {
                        enabledParam.SetNeverInteractable();
                    }
                }
            }

            // The description shows CurrentSelection.name, while the chooser below is keyed by the
            // GameObject's name.
            var currentSelectionDescription = new ParamString("currentSelectionDescription", "CurrentSelectionDescription", "Current Selection Description", gameObjectSelector.CurrentSelection.name);
            currentSelectionDescription.SetNeverInteractable();
            controllables.Add(currentSelectionDescription);

            var choiceNames = new List<string>();
            foreach (var choice in gameObjectSelector.choices)
            {
                choiceNames.Add(choice.gameObject.name);
            }
            var currentSelection = new ParamStringChooser("currentSelection", "CurrentSelection", "Current Selection", gameObjectSelector.CurrentSelection.gameObject.name, choiceNames);
            currentSelection.OnValueChanged.AddListener((p) => {
                // Turns off the outgoing choice before Select changes which container is current.
                SetCurrentContainerEnabled(false);
                gameObjectSelector.Select(p.Value);
                SetCurrentContainerEnabled(true);
                currentSelectionDescription.Value = gameObjectSelector.CurrentSelection.name;
            });
            controllables.Add(currentSelection);

            var nextSelection = new Action("nextSelection", "NextSelection", "Next Selection");
            nextSelection.OnTriggered.AddListener((a) => {
                SetCurrentContainerEnabled(false);
                gameObjectSelector.NextSelection();
                SetCurrentContainerEnabled(true);
                // ValueNoCallback keeps the chooser's own listener from running, so the selection
                // is not switched a second time.
                currentSelection.ValueNoCallback = gameObjectSelector.CurrentSelection.gameObject.name;
                currentSelectionDescription.Value = gameObjectSelector.CurrentSelection.name;
            });
            controllables.Add(nextSelection);

            var previousSelection = new Action("previousSelection", "PreviousSelection", "Previous Selection");
            previousSelection.OnTriggered.AddListener((a) => {
                SetCurrentContainerEnabled(false);
                gameObjectSelector.PreviousSelection();
                SetCurrentContainerEnabled(true);
                currentSelection.ValueNoCallback = gameObjectSelector.CurrentSelection.gameObject.name;
                currentSelectionDescription.Value = gameObjectSelector.CurrentSelection.name;
            });
            controllables.Add(previousSelection);

            // Limited to the range -180 to 180 through Min and Max.
            rotationParam = new ParamFloat("rotation", "Rotation", "Rotation", gameObjectSelector.Rotation, 1);
            rotationParam.Min = -180f;
            rotationParam.Max = 180f;
            rotationParam.OnValueChanged.AddListener((p) => {
                gameObjectSelector.Rotation = p.Value;
            });
            controllables.Add(rotationParam);

            var autorotationParam = new ParamBool("autoRotation", "AutoRotation", "Auto Rotation", gameObjectSelector.AutoRotate);
            autorotationParam.OnValueChanged.AddListener((p) => {
                gameObjectSelector.AutoRotate = p.Value;
            });
            controllables.Add(autorotationParam);

            return controllables;
        }

        protected void Update()
        {
            // Runs every frame, so values changed on the selector, such as by auto-rotation,
            // always show in the param.
            rotationParam.Value = gameObjectSelector.Rotation;
        }
    }
}
