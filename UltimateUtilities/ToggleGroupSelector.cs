/*
 * Builds a set of named, mutually exclusive options by cloning toggleTemplate under
 * togglesContainer and joining each clone's Toggle to toggleGroup. Two dictionaries keyed by
 * option name hold each clone's RectTransform and Toggle, and every add, rename, remove and clear
 * updates both. Turning a toggle on reads that clone's current label text into SelectedOption,
 * which raises OnSelectedOptionChanged. Ending an edit in a clone's optional TMP_InputField
 * renames the option, through RenameOption or an external handler.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UltimateUtilities
{
    /// <summary>
    /// Shows the selected <see cref="Toggle"/> from <see cref="ToggleGroup"/>
    /// </summary>
    public class ToggleGroupSelector : MonoBehaviour
    {
        public ToggleGroup toggleGroup;
        /// <summary>
        /// Needs a TMP_Text and a Toggle among its children; clones are activated on creation, so
        /// the template itself can stay inactive.
        /// </summary>
        public RectTransform toggleTemplate;
        public RectTransform togglesContainer;
        public bool useExternalRenameOptionHandler;
        /// <summary>
        /// Used only while useExternalRenameOptionHandler is true and this is non-null; it then
        /// replaces the built-in RenameOption entirely.
        /// </summary>
        public RenameOptionHandler renameOptionHandler;

        /// <summary>
        /// Receives the label text from before the edit and the edited text; nothing is renamed
        /// unless the handler does it, for example by calling RenameOption.
        /// </summary>
        public delegate void RenameOptionHandler(ToggleGroupSelector toggleGroupSelector, string option, string newOptionName);

        /// <summary>
        /// Sets <see cref="SelectedOption"/>
        /// </summary>
        public string SelectedOption
        {
            get { return _selectedOption; }
            set
            {
                // An unknown name leaves the selection unchanged but still raises the event; once
                // a selection exists, a null value throws when used as a dictionary key.
                if (_selectedOption != value)
                {
                    Toggle toggle;
                    if (optionNameToToggle.TryGetValue(value, out toggle))
                    {
                        // Stored before isOn is set: turning the toggle on calls back into this
                        // setter with the label text, which then equals the stored value and
                        // returns, so the event fires once.
                        _selectedOption = value;
                        toggle.isOn = true;
                    }

                    _onSelectedOptionChanged.Invoke(this);
                }
            }
        }
        /// <summary>
        /// Fired when <see cref="SelectedOption"/> has changed
        /// </summary>
        public UnityEvent<ToggleGroupSelector> OnSelectedOptionChanged => _onSelectedOptionChanged;

        protected Dictionary<string, RectTransform> optionNameToRectTransform = new Dictionary<string, RectTransform>();
        protected Dictionary<string, Toggle> optionNameToToggle = new Dictionary<string, Toggle>();
        protected UnityEvent<ToggleGroupSelector> _onSelectedOptionChanged = new UnityEvent<ToggleGroupSelector>();
        protected string _selectedOption;

        /// <summary>
        /// Add a new option with no checking if this option already exists
        /// </summary>
        /// <param name="option"></param>
        protected void AddOptionInternal(string option)
        {
            RectTransform toggleRect = Instantiate(toggleTemplate, togglesContainer);
            toggleRect.gameObject.SetActive(true);

            var toggleLabel = toggleRect.GetComponentInChildren<TMP_Text>();
            toggleLabel.text = option;
            // Passing true finds the edit field even while it is inactive; the label lookup above
            // skips inactive children.
            var inputField = toggleRect.GetComponentInChildren<TMP_InputField>(true);

            if (inputField != null)
            {
                inputField.text = option;
                // Reads the label at edit time rather than the captured option, so the current
                // name is used after any earlier rename.
                inputField.onEndEdit.AddListener((value) =>
                {
                    RenameOptionFromInputField(toggleLabel.text, value);
                });
            }

            var toggle = toggleRect.GetComponentInChildren<Toggle>();
            // Set before the listener is added and before joining the group, so a template saved
            // as on neither raises a selection nor affects other toggles.
            toggle.isOn = false;
            toggle.group = toggleGroup;
            toggle.onValueChanged.AddListener((value) =>
            {
                if (value)
                {
                    SelectedOption = toggleLabel.text;
                }
            });

            // The indexer replaces an existing entry, leaving its earlier clone in the scene but
            // untracked; AddOption checks for that first.
            optionNameToRectTransform[option] = toggleRect;
            optionNameToToggle[option] = toggle;
        }

        /// <summary>
        /// Add a new option if it does not exist yet
        /// </summary>
        /// <param name="option"></param>
        public bool AddOption(string option)
        {
            if (optionNameToToggle.ContainsKey(option))
            {
                Debug.LogError($"Option {option} already exists");
                return false;
            }

            AddOptionInternal(option);
            return true;
        }

        /// <summary>
        /// Called when an option name is changed by an <see cref="InputField"/>
        /// </summary>
        /// <param name="oldOptionName"></param>
        /// <param name="newOptionName"></param>
        protected void RenameOptionFromInputField(string oldOptionName, string newOptionName)
        {
            if (useExternalRenameOptionHandler && renameOptionHandler != null)
            {
                renameOptionHandler.Invoke(this, oldOptionName, newOptionName);
            }
            else
            {
                RenameOption(oldOptionName, newOptionName);
            }
        }

        /// <summary>
        /// Rename the option
        /// </summary>
        /// <param name="option"></param>
        public void RenameOption(string option, string newOptionName)
        {
            RectTransform rectTransform;
            if (optionNameToRectTransform.TryGetValue(option, out rectTransform))
            {
                // Renaming an option to its own name also lands here, since the old key is still
                // present.
                if (optionNameToRectTransform.ContainsKey(newOptionName))
                {
                    Debug.LogError($"Option {newOptionName} already exists");
                    return;
                }

                // Relabelling also redirects both listeners set up in AddOptionInternal, since
                // they read this label text.
                var label = rectTransform.GetComponentInChildren<TMP_Text>();
                label.text = newOptionName;
                var inputField = rectTransform.GetComponentInChildren<TMP_InputField>(true);
                if (inputField != null)
                {
                    inputField.text = newOptionName;
                }

                optionNameToRectTransform.Remove(option);
                optionNameToRectTransform[newOptionName] = rectTransform;

                // Indexing assumes both dictionaries hold the same keys; it throws if they differ.
                var toggle = optionNameToToggle[option];
                optionNameToToggle.Remove(option);
                optionNameToToggle[newOptionName] = toggle;

                if (_selectedOption == option)
                {
                    // The selection follows the rename without raising OnSelectedOptionChanged.
                    _selectedOption = newOptionName;
                }
            }
            else
            {
                Debug.LogError($"Option {option} not found");
            }
        }

        /// <summary>
        /// Remove an option
        /// </summary>
        /// <param name="option"></param>
        public void RemoveOption(string option)
        {
            RectTransform rectTransform;
            // An unknown name is ignored without logging, unlike in RenameOption.
            if (optionNameToRectTransform.TryGetValue(option, out rectTransform))
            {
                Destroy(rectTransform.gameObject);
                optionNameToRectTransform.Remove(option);
                optionNameToToggle.Remove(option);
            }
        }

        public void ClearOptions()
        {
            foreach (var rectTransform in optionNameToRectTransform.Values)
            {
                Destroy(rectTransform.gameObject);
            }
            optionNameToRectTransform.Clear();
            optionNameToToggle.Clear();
        }

        public void SetOptions(IEnumerable<string> newOptions)
        {
            // Duplicate names in newOptions are logged and skipped by AddOption; all new toggles
            // start off, and the stored selection is not cleared.
            ClearOptions();
            foreach (var option in newOptions)
            {
                AddOption(option);
            }
        }
    }
}
