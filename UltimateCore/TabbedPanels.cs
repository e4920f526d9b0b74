/*
 * A ControllablesSet that manages named tab panels. Each panel is an instance of panelPrefab in
 * panelContainer, an option in a ToggleGroupSelector and a choice in a string chooser param, and
 * choosing a panel activates it and hides the others. Each panel also gets a name ParamString and
 * a remove Action, both registered with this set. Renaming the param renames the panel everywhere,
 * and removing the panel deregisters and disposes both. Panel names are saved to and restored from
 * JSON under "panelNames". When they are missing, defaults come from startingPanelNames or a
 * single numbered panel. Selection flows from a tab click to the chooser, and from there to
 * InternalSelectPanel, which sets which panels are active.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using UltimateUtilities;

namespace UltimateCore
{
    public class TabbedPanels : ControllablesSet
    {
        // Panel container
        public class Panel
        {
            public string name;
            public RectTransform panel;
        }

        // The ultimate utilities toggle group selector which determines the tabs
        public ToggleGroupSelector tabSelector;

        // The container for all the panels, only one panel will be active at a time
        public RectTransform panelContainer;

        // A prefab for a Panel, may be a ControllablesSet to allow the management of
        // controllables
        public RectTransform panelPrefab;

        // An optional button to display a menu to add a panel
        public Button addPanelButton;

        // A list of panel names to start with
        public string[] startingPanelNames;

        /// <summary>
        /// Adds a numbered panel when triggered and is linked to addPanelButton when one is set.
        /// </summary>
        protected Action addPanelAction;

        /// <summary>
        /// Its value is the name of the selected panel and its choices mirror the panel names;
        /// setting it activates that panel. AddPanel and RemovePanel need it to be non-null.
        /// </summary>
        protected ParamStringChooser selectedPanelChooser;
        
        // The list of current panels
        protected List<Panel> panels = new List<Panel>();
        
        // A map from a panel to the list of all the controllables associated with the panel
        // It is used to register and deregister controllable
        protected Dictionary<Panel, List<Controllable>> panelToControllablesMap
            = new Dictionary<Panel, List<Controllable>>();

        /// <summary>
        /// Maps each panel to its name param so that RenameOptionHandler can route a tab rename
        /// through the param.
        /// </summary>
        protected Dictionary<Panel, ParamString> panelToNameParamMap
            = new Dictionary<Panel, ParamString>();

        /// <summary>
        /// Maps each panel name to its panel; the keys are kept in step with panel.name on add,
        /// rename and remove, and AddPanel uses it to reject duplicate names.
        /// </summary>
        protected Dictionary<string, Panel> nameToPanel = new Dictionary<string, Panel>();
        
        // The current count of panels used to generate unique panel names
        // It will be incremented, so do not rely on it to delete the panels!
        protected int panelNameCount = 1;

        /// <summary>
        /// Restores the panel names from JSON
        /// </summary>
        public override void EarlyRestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true)
        {
            // When a name array is present, all panels are replaced by panels with those names, in
            // stored order. When it is absent and setMissingToDefault is true, the panels are
            // reset to the defaults. Otherwise the current panels are kept. A null jc counts as
            // absent.
            JSONArray panelNames = null;
            if (jc != null)
            {
                panelNames = jc["panelNames"].AsArray;
            }
            if (panelNames != null)
            {
                ClearPanels();
                foreach (JSONNode panelName in panelNames)
                {
                    // A name that repeats in the array is rejected by AddPanel with an error, so
                    // only its first occurrence makes a panel.
                    AddPanel(panelName.Value);
                }
            }
            else if (setMissingToDefault)
            {
                ClearPanels();
                CreateDefaultPanels();
            }
        }

        /// <summary>
        /// Stores the panel names in list order, so that a restore recreates the tabs in the same
        /// order, then stores the base set's data. It always returns true.
        /// </summary>
        protected override bool StoreJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool forceStore)
        {
            JSONArray panelNames = new JSONArray();
            foreach (Panel panel in panels)
            {
                panelNames.Add(panel.name);
            }
            jc["panelNames"] = panelNames;
            
            base.StoreJSONInternal(jc, tagMatchExpression, forceStore);
            
            return true;
        }

        /// <summary>
        /// Builds a panel from the prefab, creates its name param and remove action, and registers
        /// both. It then adds the panel to the maps, the chooser and the tab selector, and selects
        /// the new tab. It returns null and logs an error when the name is taken or tabSelector or
        /// panelPrefab is unset.
        /// </summary>
        public Panel AddPanel(string name)
        {
            if (tabSelector != null && panelPrefab != null)
            {
                if (nameToPanel.ContainsKey(name))
                {
                    Debug.LogError($"Panel with name {name} already exists");
                    return null;
                }
                
                List<Controllable> controllables = new List<Controllable>();

                Panel panel = new Panel();
                
                // Create panel
                panel.panel = GameObject.Instantiate(panelPrefab, panelContainer);
                // The instance is activated here in case the prefab was stored inactive.
                panel.panel.gameObject.SetActive(true);
                
                // Set panel name
                panel.name = name;
                
                // Create the param name param
                ParamString panelNameParam = new ParamString(this, "panelName", "PanelName", "Panel Name", name, name);
                panelNameParam.controlsPath = true;
                // Rename listener: it first tries to set the param group's Id to the new value. If
                // the group accepted it, the name change spreads to the instance, the maps, the
                // tab and the chooser. If not, the param reverts to the panel's current name. For
                // example, renaming "1" to "Main" swaps the nameToPanel key, renames the tab
                // option and rebuilds the chooser's choices. If "1" was selected, the chooser
                // moves to "Main".
                panelNameParam.OnValueChanged.AddListener((ParamString param) => {
                    if (panelNameParam.Group.Id != panelNameParam.Value)
                    {
                        string previousId = panelNameParam.Group.Id;
                        panelNameParam.Group.Id = panelNameParam.Value;

                        if (panelNameParam.Group.Id == panelNameParam.Value)
                        {
                            panel.name = panelNameParam.Value;
                            
                            ControllablesSet panelControllablesSet = panel.panel.GetComponent<ControllablesSet>();
                            if (panelControllablesSet != null)
                            {
                                panelControllablesSet.Id = panel.name;
                            }
                            else
                            {
                                panel.panel.name = panel.name;
                            }
                            
                            nameToPanel.Remove(previousId);
                            nameToPanel[panel.name] = panel;

                            tabSelector.RenameOption(previousId, panel.name);
                            
                            List<string> choices = new List<string>();
                            foreach (Panel aPanel in panels)
                            {
                                choices.Add(aPanel.name);
                            }
                            // Read before the choices are rebuilt so that the old selection can be
                            // compared with previousId afterwards.
                            string currentPanelName = selectedPanelChooser.Value;
                            selectedPanelChooser.SetChoices(choices);
                            if (currentPanelName == previousId)
                            {
                                selectedPanelChooser.Value = panel.name;
                            }
                            
                        }
                        else
                        {
                            panelNameParam.Value = panel.name;
                        }
                    }
                });
                // Both branches name the GameObject after the panel; a ControllablesSet panel also
                // takes the name as its Id.
                ControllablesSet controllablesSet = panel.panel.GetComponent<ControllablesSet>();
                if (controllablesSet != null)
                {
                    panel.panel.name = panel.name;
                    controllablesSet.Id = panel.name;
                }
                else
                {
                    panel.panel.name = panel.name;
                }

                // To find out if a param belongs to a panel
                panelToNameParamMap[panel] = panelNameParam;
                
                controllables.Add(panelNameParam);
                
                // Create the remove panel action
                Action removePanelAction = new Action(this, "RemovePanel", "RemovePanel", "Remove Panel", name);
                removePanelAction.useCustomInteractiveUndo = true;
                removePanelAction.OnTriggeredNonInteractive.AddListener((Action action) => {
                    RemovePanel(panel);
                });
                removePanelAction.OnTriggeredInteractive.AddListener((Action action) => {
                    RemovePanelInteractive(panel);
                });
                controllables.Add(removePanelAction);

                // This stored list is exactly what RemovePanel later deregisters and disposes.
                panelToControllablesMap[panel] = controllables;
                
                // Register controllables
                RegisterControllablesFromList(controllables);
                
                nameToPanel[panel.name] = panel;
                
                // Add to panel list
                panels.Add(panel);
                
                // Update the panel chooser
                selectedPanelChooser.AddChoice(panel.name);
                
                // Update the tab selector
                tabSelector.AddOption(panel.name);
                // The new panel becomes the selected tab.
                tabSelector.SelectedOption = panel.name;
                
                return panel;
            }
            else
            {
                Debug.LogError("TabSelector or PanelPrefab not set");
            }
            return null;
        }

        /// <summary>
        /// Picks the first unused number at or above panelNameCount. For example, with the count at
        /// 1 and panels "1" and "2" existing, it tries "1" and then "2", picks "3", and leaves the
        /// count at 4.
        /// </summary>
        public Panel AddPanel()
        {
            string countString = panelNameCount.ToString();
            while (nameToPanel.ContainsKey(countString))
            {
                panelNameCount++;
                countString = panelNameCount.ToString();
            }

            // Moves past the number just used so that the next call starts above it.
            panelNameCount++;
            
            return AddPanel(countString);
        }

        /// <summary>
        /// Deregisters the panel's controllables before disposing them, then removes the panel from
        /// the maps, the list, the chooser and the tabs, and destroys its instance. A panel not in
        /// the list is ignored.
        /// </summary>
        public void RemovePanel(Panel panel)
        {
            if (panels.Contains(panel))
            {
                if (panelToControllablesMap.TryGetValue(panel, out List<Controllable> controllables))
                {
                    DeregisterControllablesFromList(controllables);
    
                    panelToControllablesMap.Remove(panel);
                    foreach (Controllable controllable in controllables)
                    {
                        controllable.Dispose();
                    }
                }
                panelToNameParamMap.Remove(panel);
                
                nameToPanel.Remove(panel.name);
                panels.Remove(panel);
                
                selectedPanelChooser.RemoveChoice(panel.name);
                
                Destroy(panel.panel.gameObject);

                tabSelector.RemoveOption(panel.name);
            }
        }

        /// <summary>
        /// Same teardown as RemovePanel, but it disposes interactively; the remove action uses it
        /// for interactive triggers.
        /// </summary>
        public void RemovePanelInteractive(Panel panel)
        {
            if (panels.Contains(panel))
            {
                if (panelToControllablesMap.TryGetValue(panel, out List<Controllable> controllables))
                {
                    DeregisterControllablesFromList(controllables);
    
                    panelToControllablesMap.Remove(panel);
                    foreach (Controllable controllable in controllables)
                    {
                        controllable.DisposeInteractive();
                    }
                }

                panelToNameParamMap.Remove(panel);
                
                nameToPanel.Remove(panel.name);
                panels.Remove(panel);
                
                selectedPanelChooser.RemoveChoice(panel.name);
                
                Destroy(panel.panel.gameObject);

                tabSelector.RemoveOption(panel.name);
            }
        }

        protected void ClearPanels()
        {
            // Removes the first panel until none remain, because RemovePanel shrinks the list. The
            // count is then reset so that numbering restarts at 1.
            while (panels.Count > 0)
            {
                RemovePanel(panels[0]);
            }

            panelNameCount = 1;
        }

        /// <summary>
        /// A tab rename is applied through the name param's interactive setter, so the rename
        /// listener in AddPanel does the renaming and may reject it. A name with no panel is
        /// ignored.
        /// </summary>
        protected void RenameOptionHandler(ToggleGroupSelector toggleGroupSelector, string option, string newOptionName)
        {
            if (nameToPanel.TryGetValue(option, out Panel panel))
            {
                if (panelToNameParamMap.TryGetValue(panel, out ParamString nameParam))
                {
                    // Each panel handles how the panel is renamed
                    nameParam.ValueInteractive = newOptionName;
                }
            }
        }

        protected void InternalSelectPanel(string name)
        {
            // Only the matching panel stays active. An unknown name leaves every panel as it was,
            // but it still becomes the tab selector's selected option.
            if (nameToPanel.TryGetValue(name, out Panel selectedPanel))
            {
                foreach (Panel panel in panels)
                {
                    panel.panel.gameObject.SetActive(panel == selectedPanel);
                }
            }
            tabSelector.SelectedOption = name;
        }

        /// <summary>
        /// The argument is ignored; the chooser's current value names the panel.
        /// </summary>
        protected void SelectPanel(ParamStringChooser chooser)
        {
            InternalSelectPanel(selectedPanelChooser.Value);
        }

        /// <summary>
        /// Without a tabSelector this returns an empty list and leaves addPanelAction and
        /// selectedPanelChooser null, so AddPanel and RemovePanel cannot work.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            List<Controllable> controllables = new List<Controllable>();

            // Tabbed panels needs a ToggleGroupSelector
            if (tabSelector != null)
            {
                // Create the add panel action
                addPanelAction = new Action("AddPanel", "AddPanel", "Add Panel");
                // Adding a panel is not undoable.
                addPanelAction.undoEnabled = false;
                addPanelAction.OnTriggered.AddListener((Action action) => {
                    AddPanel();
                });
                controllables.Add(addPanelAction);
                
                // Link to a button
                if (addPanelButton != null)
                {
                    addPanelAction.RegisterTriggerButton(addPanelButton);
                }
                
                // Create selected panel chooser param
                selectedPanelChooser = new ParamStringChooser("SelectedPanel", "Selected Panel", "Selected Panel", "", new List<string>());
                selectedPanelChooser.OnValueChanged.AddListener(SelectPanel);
                controllables.Add(selectedPanelChooser);

                // A rename made in the tab UI goes to RenameOptionHandler instead of being handled
                // by the selector itself.
                tabSelector.useExternalRenameOptionHandler = true;
                tabSelector.renameOptionHandler = RenameOptionHandler;
                // A tab click sets the chooser, whose listener then activates the matching panel.
                tabSelector.OnSelectedOptionChanged.AddListener((ToggleGroupSelector selector) => {
                    selectedPanelChooser.Value = selector.SelectedOption;
                });
            }
            
            return controllables;
        }

        protected void CreateDefaultPanels()
        {
            // A non-empty startingPanelNames list creates one panel per name; otherwise a single
            // numbered panel is created.
            if (startingPanelNames != null && startingPanelNames.Length > 0)
            {
                // Create panels according to this start names list
                foreach (string startingPanelName in startingPanelNames)
                {
                    AddPanel(startingPanelName);
                }
            }
            else
            {
                // Create a default panel
                AddPanel();
            }
        }

        public override void Awake()
        {
            // Skipped when awakeCalled is already true, so a second Awake doesn't initialize again
            // or add duplicate default panels.
            if (!awakeCalled)
            {
                base.Awake();

                CreateDefaultPanels();
            }
        }
    }
}
