/*
 * Runs the UltimateCore runtime through xunit facts. Each fact starts from a scene built by
 * NewScene, which resets the engine loop and the undo history, rebuilds the scene and adds a test
 * set under the root container. The facts cover param clamping and events, action triggers from
 * code and buttons, filtering by level and visibility, path lookup and disposal, JSON store and
 * restore into a rebuilt scene, tabbed panel persistence, and undo and redo. Restore facts assert
 * only after EngineLoop.Run(2).
 */
using System.Collections.Generic;
using TMPro;
using UltimateCore;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Action = UltimateCore.Action;

/// <summary>
/// The UltimateCore core (008): params, actions, sets, containers, store and restore, undo.
/// </summary>
public class Part008CoreTests
{
    /// <summary>
    /// A fresh start scene with a TestControllablesSet (an int, a float, a bool and a chooser) under
    /// the root container.
    /// </summary>
    static TestControllablesSet NewScene(out ControllablesSetContainer root)
    {
        // Resetting the loop and clearing undo history first keeps anything queued or recorded by
        // an earlier fact out of this one.
        EngineLoop.Reset();
        UndoManager.ClearStateChanges();
        Program.BuildScene();
        root = GameObject.Find("Root").GetComponent<ControllablesSetContainer>();
        GameObject go = new GameObject("Test");
        go.transform.SetParent(root.transform);
        TestControllablesSet set = go.AddComponent<TestControllablesSet>();
        // Each count of one yields one param whose name ends in 0, such as TestParamInt0, and the
        // facts look params up by those names after RebuildParams.
        set.autoGenerateIntCount = 1;
        set.autoGenerateBoolCount = 1;
        set.autoGenerateStringChooserCount = 1;
        set.autoGenerateFloatCount = 1;
        set.RebuildParams();
        return set;
    }

    /// <summary>
    /// The new GameObject has no parent, so these widgets sit outside the root container.
    /// </summary>
    static T Widget<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    [Fact]
    public void ParamsAndActionsFollowTheirRules()
    {
        TestControllablesSet set = NewScene(out _);
        ParamFloat f = (ParamFloat)set.GetParam("TestParamFloat0");
        float seen = -1f;
        f.OnValueChanged.AddListener((ParamFloat p) => seen = p.Value);
        f.Value = 1.23456f;
        // The listener is expected to see 1.23 rather than 1.23456, so the value is reduced before
        // the event fires.
        Assert.Equal(1.23f, seen);
        f.Min = 0f;
        f.Max = 1f;
        f.Constrained = true;
        // Once Max is 1 and Constrained is on, the earlier 1.23 is expected to drop to 1.
        Assert.Equal(1f, f.Value);

        ParamStringChooser chooser = (ParamStringChooser)set.GetParam("TestParamStringChooser0");
        string chosen = null;
        chooser.OnValueChanged.AddListener((ParamStringChooser p) => chosen = p.Value);
        chooser.ValueIndex = 2;
        chooser.ValueIndex = 99;
        // The last value the listener holds is expected to be "Choice 3", the one index 2 gives.
        Assert.Equal("Choice 3", chosen);

        f.OverrideEnabled = false;
        f.SetValueToDefault();
        // Resetting to default is expected to turn override back on as well as set the value to 0.
        Assert.True(f.OverrideEnabled);
        Assert.Equal(0f, f.Value);

        Action action = new Action(set, "go", "Test", "Go");
        List<string> fired = new List<string>();
        action.OnTriggered.AddListener(a => fired.Add("any"));
        action.OnTriggeredInteractive.AddListener(a => fired.Add("user"));
        Button button = Widget<Button>();
        action.RegisterTriggerButton(button);
        button.onClick.Invoke();
        action.Trigger();
        // The button click fires OnTriggered and then OnTriggeredInteractive, while Trigger from
        // code fires only OnTriggered, giving these three entries in this order.
        Assert.Equal(new[] { "any", "user", "any" }, fired);
    }

    [Fact]
    public void NonInteractableParamRefusesItsWidgetButNotCode()
    {
        TestControllablesSet set = NewScene(out _);
        ParamInt p = (ParamInt)set.GetParam("TestParamInt0");
        TMP_InputField field = Widget<TMP_InputField>();
        p.RegisterValueInputField(field);
        p.SetInteractable(false);
        field.onEndEdit.Invoke("8");
        // The field's edit is ignored while the param is not interactable, so the value stays 0.
        Assert.Equal(0, p.Value);
        p.Value = 9;
        // Setting Value from code still works and is written back into the field as text.
        Assert.Equal("9", field.text);
    }

    [Fact]
    public void FilterKeepsLevelsUpToMaxAndHidesHidden()
    {
        TestControllablesSet set = NewScene(out _);
        ControllablesFilter filter = Widget<ControllablesFilter>();
        filter.ControllablesSetToFilter = set;
        set.RegisterAction(new Action(set, "expert", "Test", "Expert", "", Controllable.LevelOption.Expert));
        set.GetParam("TestParamBool0").Visible = false;
        // The set has four params: int, float, bool and chooser. With the bool hidden, the default
        // level yields 3. MaxLevel 2 admits the expert action, giving 4. ShowHidden adds back the
        // bool, giving 5.
        int Count() => new List<Controllable>(filter.GetFilteredControllables()).Count;
        Assert.Equal(3, Count());
        filter.MaxLevel = 2;
        Assert.Equal(4, Count());
        filter.ShowHidden = true;
        Assert.Equal(5, Count());
    }

    [Fact]
    public void ContainerTreeResolvesPathsAndDropsDisposedSets()
    {
        TestControllablesSet set = NewScene(out ControllablesSetContainer root);
        GameObject childGO = new GameObject("Child");
        childGO.transform.SetParent(root.transform);
        ControllablesSetContainer child = childGO.AddComponent<ModifiableControllablesSetContainerWrapper>();
        // A container under Root's transform is expected to report Root as its container.
        Assert.Same(root, child.Container);
        child.AddControllablesSet(set);
        set.RegisterAction(new Action(set, "act", "Test", "Act", "G/H"));
        Assert.Same(set, ControllablesSetContainer.FindControllablesSetAtPath("Root/Child/Test"));
        Assert.Same(set.GetParam("TestParamInt0"), ControllablesSetContainer.FindControllableAtPath("Root/Child/Test/TestParamInt0"));
        Assert.Equal("Root/Child/Test/G/H", ControllablesSetContainer.FindControllablesSetGroupAtPath("Root/Child/Test/G/H").FullPath);
        // Root lists no set directly because the set was added to Child. The action's group G/H
        // resolves beneath the set's own path.
        Assert.Empty(root.ControllablesSets);
        GameObject twin = new GameObject("Test");
        twin.transform.SetParent(childGO.transform);
        // A second set named Test in the same container is expected to resolve as "Test 2".
        Assert.Same(twin.AddComponent<TestControllablesSet>(), ControllablesSetContainer.FindControllablesSetAtPath("Root/Child/Test 2"));

        // Disposing Child removes its sets from path lookup and removes Child from Root's
        // children.
        child.DisposeInteractive();
        Assert.Null(ControllablesSetContainer.FindControllablesSetAtPath("Root/Child/Test"));
        Assert.DoesNotContain(child, root.Children);
    }

    [Fact]
    public void StoredSceneRestoresIntoAFreshScene()
    {
        TestControllablesSet set = NewScene(out ControllablesSetContainer root);
        ((ParamFloat)set.GetParam("TestParamFloat0")).Value = 0.5f;
        ((ParamBool)set.GetParam("TestParamBool0")).Value = true;
        // The store is kept as text, so the second NewScene shares no objects with the first.
        string text = root.StoreJSON(null, false, true).ToString();

        set = NewScene(out root);
        ((ParamInt)set.GetParam("TestParamInt0")).Value = 4;
        root.RestoreJSON(JSONNode.Parse(text).AsArray);
        EngineLoop.Run(2);
        Assert.Equal(0.5f, ((ParamFloat)set.GetParam("TestParamFloat0")).Value);
        Assert.True(((ParamBool)set.GetParam("TestParamBool0")).Value);
        Assert.Equal(0, ((ParamInt)set.GetParam("TestParamInt0")).Value);
    }

    /// <summary>
    /// Tabbed panels with a tab selector and a panel view, made inactive so they wake once wired.
    /// </summary>
    static TabbedPanels NewTabs(Transform parent)
    {
        GameObject go = new GameObject("Tabs");
        // Wiring happens while the object is inactive. The final SetActive(true) lets the
        // component start with the selector, prefab, containers and starting names A and B already
        // set.
        go.SetActive(false);
        go.transform.SetParent(parent);
        TabbedPanels tabs = go.AddComponent<TabbedPanels>();
        ToggleGroupSelector selector = Widget<ToggleGroupSelector>();
        // The toggle template carries a TextMeshPro label child and is deactivated before being
        // handed to the selector.
        RectTransform template = new GameObject("Tab", typeof(RectTransform), typeof(Toggle)).GetComponent<RectTransform>();
        new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(template);
        template.gameObject.SetActive(false);
        selector.toggleTemplate = template;
        selector.togglesContainer = new GameObject("TabBar", typeof(RectTransform)).GetComponent<RectTransform>();
        selector.toggleGroup = Widget<ToggleGroup>();
        tabs.tabSelector = selector;
        tabs.panelPrefab = new GameObject("Panel", typeof(RectTransform)).GetComponent<RectTransform>();
        tabs.panelContainer = new GameObject("Panels", typeof(RectTransform)).GetComponent<RectTransform>();
        tabs.startingPanelNames = new[] { "A", "B" };
        go.SetActive(true);
        return tabs;
    }

    [Fact]
    public void TabbedPanelsNamesAreStoredAndRestored()
    {
        NewScene(out ControllablesSetContainer root);
        TabbedPanels tabs = NewTabs(root.transform);
        tabs.AddPanel("C");
        string text = root.StoreJSON(null, false, true).ToString();

        NewScene(out root);
        tabs = NewTabs(root.transform);
        root.RestoreJSON(JSONNode.Parse(text).AsArray);
        EngineLoop.Run(2);
        // After restore, panel C exists with its panelName param. Adding C again is expected to
        // return null, and C is expected to be the selected tab.
        Assert.NotNull(ControllablesSetContainer.FindControllableAtPath("Root/Tabs/C/panelName"));
        Assert.Null(tabs.AddPanel("C"));
        Assert.Equal("C", tabs.tabSelector.SelectedOption);
    }

    [Fact]
    public void InteractiveEditIsUndoneRedoneAndCleared()
    {
        TestControllablesSet set = NewScene(out _);
        ParamFloat f = (ParamFloat)set.GetParam("TestParamFloat0");
        ExtendedSlider slider = Widget<ExtendedSlider>();
        f.RegisterValueSlider(slider);
        // Moving the slider records an undo step. The later code assignment of 0.2 is expected not
        // to add one, because Undo returns to 0 and Redo returns to 0.7.
        slider.value = 0.7f;
        f.Value = 0.2f;
        UndoManager.Undo();
        Assert.Equal(0f, f.Value);
        Assert.Equal(0f, slider.value);
        UndoManager.Redo();
        Assert.Equal(0.7f, f.Value);
        UndoManager.ClearStateChanges();
        // With the history cleared, Undo has nothing to revert, so the value stays 0.7.
        UndoManager.Undo();
        Assert.Equal(0.7f, f.Value);
    }

    /// <summary>
    /// Appends each do and undo call to a shared log so the order in which changes are applied can
    /// be checked.
    /// </summary>
    class LoggedChange : StateChange
    {
        public List<string> log;
        public string name;
        protected override void DoInternal() => log.Add("do " + name);
        protected override void UndoInternal() => log.Add("undo " + name);
    }

    [Fact]
    public void StateChangeListUndoesInReverse()
    {
        NewScene(out _);
        List<string> log = new List<string>();
        StateChangeList list = new StateChangeList();
        list.Add(new LoggedChange { log = log, name = "a" });
        list.Add(new LoggedChange { log = log, name = "b" });
        UndoManager.RegisterStateChange(list);
        UndoManager.Undo();
        UndoManager.Redo();
        // The list is undone in reverse order, b then a, and redone in insertion order, a then b.
        Assert.Equal(new[] { "undo b", "undo a", "do a", "do b" }, log);
    }

    [Fact]
    public void TransformIsFoundAgainByPathAfterRecreation()
    {
        NewScene(out _);
        GameObject parent = new GameObject("Rig");
        GameObject node = new GameObject("Hand");
        node.transform.SetParent(parent.transform);
        // The path comes from names in the hierarchy. A new object with the same name under the
        // same parent is found from it after the first object is destroyed.
        string path = UndoManager.GetTransformPath(node.transform);
        Object.DestroyImmediate(node);
        GameObject again = new GameObject("Hand");
        again.transform.SetParent(parent.transform);
        Assert.Same(again.transform, UndoManager.FindTransform(path));
    }
}
