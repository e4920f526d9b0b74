/*
 * Shows one game object at a time from a list and optionally spins a transform about the Y axis,
 * and connects optional UI slider, toggle and buttons to these actions. Sync picks the current
 * choice from whichever objects are already active and runs in Awake and OnEnable, in edit mode as
 * well. Next, Previous, Select and the CurrentSelectionIndex setter each hide the old choice, show
 * the new one and refresh the label text. The Rotation and AutoRotate setters update their UI
 * controls without notifying them, so slider and toggle callbacks do not loop back into the
 * setters.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace SOLVEREN
{
    [ExecuteInEditMode]
    public class GameObjectSelector : MonoBehaviour
    {
        [System.Serializable]
        public class Selection
        {
            public string name;
            public GameObject gameObject;
        }

        public string label = "";
        public Transform rotationTransform;

        /// <summary>
        /// Yaw in degrees, kept within [-180, 180] by the Rotation setter; hidden from the
        /// inspector so changes go through the property.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        protected float _rotation;

        public Slider rotationSlider;

        [SerializeField]
        [HideInInspector]
        protected bool _autoRotate;

        public Toggle autoRotateToggle;

        public Selection[] choices;
        public TMP_Text selectionText;

        /// <summary>
        /// Not serialized; rebuilt by Sync from the active objects, which is why CurrentSelection
        /// calls Sync when this is null.
        /// </summary>
        protected Selection currentSelection;

        [SerializeField]
        [HideInInspector]
        protected int currentSelectionIndex;

        public Button nextSelectionButton;
        public Button previousSelectionButton;
        public Button resetRotationButton;

        /// <summary>
        /// Target of ResetCurrentSelection and ResetAll; the CurrentSelectionIndex setter ignores
        /// it when it is outside choices.
        /// </summary>
        [HideInInspector]
        public int defaultSelectionIndex;

        public bool controlRotation;

        /// <summary>
        /// The index is shown one-based: with label "Hat", index 2 and a choice named "Cap" the
        /// text is "Hat 3: Cap", and with no label it is "3: Cap". Requires currentSelection to be
        /// set.
        /// </summary>
        public string SelectionText
        {
            get
            {
                if(string.IsNullOrEmpty(label))
                {
                    return (currentSelectionIndex + 1).ToString() + ": " + currentSelection.name;
                }
                return label + " " + (currentSelectionIndex + 1).ToString() + ": " + currentSelection.name;
            }
        }

        /// <summary>
        /// Only yaw is written, so any X or Z rotation on the target is replaced; with no
        /// rotationTransform the selector's own transform turns.
        /// </summary>
        protected void SyncRotation(bool fromSet = false)
        {
            if(controlRotation)
            {
                if (rotationTransform != null)
                {
                    rotationTransform.rotation = Quaternion.Euler(0f, _rotation, 0f);
                }
                else
                {
                    transform.rotation = Quaternion.Euler(0f, _rotation, 0f);
                }
            }
        }

        public float Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                // Whole turns are added or removed: 370 becomes 10 and -190 becomes 170. Exactly
                // ±180 is kept as it is.
                float rot = value;
                if (rot < -180f)
                {
                    while (rot < -180f)
                    {
                        rot += 360f;
                    }
                }
                else if (rot > 180f)
                {
                    while (rot > 180f)
                    {
                        rot -= 360f;
                    }
                }

                // An unchanged value does no work, so repeated sets and slider echoes cost
                // nothing.
                if (rot != _rotation)
                {
                    _rotation = rot;
                    SyncRotation(true);

                    if (Application.isPlaying)
                    {
                        if (rotationSlider != null)
                        {
                            // Updates the slider without invoking rotationSliderListener, which
                            // would call this setter again.
                            rotationSlider.SetValueWithoutNotify(_rotation);
                        }
                    }
                }
            }
        }

        public bool AutoRotate
        {
            get
            {
                return _autoRotate;
            }
            set
            {
                // Stores the flag only; Update reads it to turn the object, and the toggle is
                // updated without notification for the same reason as the slider.
                if(value != _autoRotate)
                {
                    _autoRotate = value;
                    if(Application.isPlaying)
                    {
                        if(autoRotateToggle != null)
                        {
                            autoRotateToggle.SetIsOnWithoutNotify(_autoRotate);
                        }
                    }
                }
            }
        }

        protected void SyncSelectionText()
        {
            if(Application.isPlaying && selectionText != null)
            {
                selectionText.text = SelectionText;
            }
        }

        public Selection CurrentSelection
        {
            get
            {
                // Since only the index is serialized, the reference can be null after a reload;
                // syncing here rebuilds it from the active objects.
                if(currentSelection == null)
                {
                    Sync();
                }

                return currentSelection;
            }
        }

        public int CurrentSelectionIndex
        {
            get
            {
                return currentSelectionIndex;
            }
            set
            {
                // Ignores the current index and any index outside choices, so neither case shows
                // or hides anything. choices must be non-null.
                if(currentSelectionIndex != value && value >= 0 && value < choices.Length)
                {
                    if (currentSelection != null)
                    {
                        currentSelection.gameObject.SetActive(false);
                    }

                    currentSelectionIndex = value;
                    currentSelection = choices[currentSelectionIndex];
                    currentSelection.gameObject.SetActive(true);

                    SyncSelectionText();
                }
            }
        }

        /// <summary>
        /// Keeps the first active choice and deactivates every later active one, so at most one
        /// stays shown. If none is active, choice 0 is activated. A null or empty choices array
        /// leaves the selection unchanged.
        /// </summary>
        public void Sync()
        {
            if(choices != null && choices.Length > 0)
            {
                // -1 marks that no active choice has been found yet during the scan.
                currentSelectionIndex = -1;

                for (int i = 0; i < choices.Length; i++)
                {
                    Selection choice = choices[i];
                    if (choice.gameObject.activeSelf)
                    {
                        if (currentSelectionIndex != -1)
                        {
                            choice.gameObject.SetActive(false);
                        }
                        else
                        {
                            currentSelection = choice;
                            currentSelectionIndex = i;
                        }
                    }
                }

                if(currentSelectionIndex == -1)
                {
                    currentSelectionIndex = 0;
                    currentSelection = choices[currentSelectionIndex];
                    currentSelection.gameObject.SetActive(true);
                }
            }

            SyncRotation(false);

            SyncSelectionText();
        }

        /// <summary>
        /// Compares against the game object's name, not Selection.name, and hides every choice that
        /// does not match. If several choices match, the last match becomes current. If none
        /// matches, all are hidden and the current index keeps its old value.
        /// </summary>
        public void Select(string name)
        {
            for (int i = 0; i < choices.Length; i++)
            {
                Selection choice = choices[i];
                if (choice.gameObject.name == name)
                {
                    currentSelection = choice;
                    currentSelectionIndex = i;
                    choice.gameObject.SetActive(true);
                }
                else
                {
                    choice.gameObject.SetActive(false);
                }

                SyncSelectionText();
            }
        }

        /// <summary>
        /// Wraps from the last choice to 0. Requires currentSelection, which Awake and OnEnable set
        /// whenever choices is non-empty.
        /// </summary>
        public void NextSelection()
        {
            currentSelection.gameObject.SetActive(false);
            currentSelectionIndex++;
            if (currentSelectionIndex >= choices.Length)
            {
                currentSelectionIndex = 0;
            }
            currentSelection = choices[currentSelectionIndex];
            currentSelection.gameObject.SetActive(true);

            SyncSelectionText();
        }

        /// <summary>
        /// Wraps from 0 to the last choice.
        /// </summary>
        public void PreviousSelection()
        {
            currentSelection.gameObject.SetActive(false);
            currentSelectionIndex--;
            if (currentSelectionIndex < 0)
            {
                currentSelectionIndex = choices.Length - 1;
            }
            currentSelection = choices[currentSelectionIndex];
            currentSelection.gameObject.SetActive(true);

            SyncSelectionText();
        }

        public void ResetRotation()
        {
            Rotation = 0f;
        }

        public void ResetCurrentSelection()
        {
            CurrentSelectionIndex = defaultSelectionIndex;
        }

        /// <summary>
        /// Uses the Rotation and CurrentSelectionIndex setters, so the slider and text follow the
        /// reset.
        /// </summary>
        public void ResetAll()
        {
            ResetRotation();
            CurrentSelectionIndex = defaultSelectionIndex;
        }

        private UnityAction<float> rotationSliderListener;
        private UnityAction<bool> autoRotateToggleListener;

        private GUIStyle _guiStyle = new GUIStyle();
        private GUIStyle marginnedBoxStyle;
        /// <summary>
        /// Built on first use from the current GUI skin's box style, with 20 pixels added to the
        /// left and right margins.
        /// </summary>
        private GUIStyle MarginnedBoxStyle
        {
            get
            {
                if (marginnedBoxStyle == null)
                {
                    marginnedBoxStyle = new GUIStyle(GUI.skin.box);
                    RectOffset margin = marginnedBoxStyle.margin;
                    marginnedBoxStyle.margin = new RectOffset(margin.left + 20, margin.right + 20, margin.top, margin.bottom);
                }
                return marginnedBoxStyle;
            }
        }

        /// <summary>
        /// Runs only in play mode and on every enable; OnDisable removes the same delegates, so
        /// listeners do not pile up across enable cycles. The lambdas are kept in fields because
        /// RemoveListener must receive the same delegate instance.
        /// </summary>
        private void InitUI()
        {
            if (Application.isPlaying)
            {
                if (rotationSlider != null)
                {
                    rotationSliderListener = (float value) =>
                    {
                        Rotation = value;
                    };
                    rotationSlider.onValueChanged.AddListener(rotationSliderListener);
                }

                if(autoRotateToggle != null)
                {
                    autoRotateToggleListener = (bool value) =>
                    {
                        AutoRotate = value;
                    };
                    autoRotateToggle.onValueChanged.AddListener(autoRotateToggleListener);
                }

                if (nextSelectionButton != null)
                {
                    // Method-group delegates compare equal by target and method, so OnDisable can
                    // remove them without keeping them in fields.
                    nextSelectionButton.onClick.AddListener(NextSelection);
                }

                if (previousSelectionButton != null)
                {
                    previousSelectionButton.onClick.AddListener(PreviousSelection);
                }

                if (resetRotationButton != null)
                {
                    resetRotationButton.onClick.AddListener(ResetRotation);
                }
            }
        }

        /// <summary>
        /// With ExecuteInEditMode these run in the editor too, picking up objects that were toggled
        /// by hand.
        /// </summary>
        void Awake()
        {
            Sync();
        }

        void OnEnable()
        {
            InitUI();

            Sync();
        }

        void Update()
        {
            if(Application.isPlaying)
            {
                if(AutoRotate)
                {
                    // Turns 30 degrees per second; the setter wraps the value, so it keeps cycling
                    // through [-180, 180].
                    Rotation += Time.deltaTime * 30f;
                }
            }
        }

        void OnDisable()
        {
            if (Application.isPlaying)
            {
                if (rotationSlider != null && rotationSliderListener != null)
                {
                    rotationSlider.onValueChanged.RemoveListener(rotationSliderListener);
                }

                if (autoRotateToggle != null && autoRotateToggleListener != null)
                {
                    autoRotateToggle.onValueChanged.RemoveListener(autoRotateToggleListener);
                }

                if (nextSelectionButton != null)
                {
                    nextSelectionButton.onClick.RemoveListener(NextSelection);
                }

                if (previousSelectionButton != null)
                {
                    previousSelectionButton.onClick.RemoveListener(PreviousSelection);
                }

                if (resetRotationButton != null)
                {
                    resetRotationButton.onClick.RemoveListener(ResetRotation);
                }
            }
        }
    }
}
