/*
 * Drives the start's desktop UI through xUnit tests, acting on widgets directly and checking the
 * params, undo history and panels behind them. Every test first calls NewScene, which resets the
 * engine loop and undo state, builds the scene, puts a generated set under Root and selects it
 * globally. Widget changes are made by setting values, typing or invoking pointer handlers. Where
 * a change reaches the UI only on the engine loop's next pass, the test calls EngineLoop.Step
 * before asserting.
 */
using System.Reflection;
using System.IO;
using System.Linq;
using TMPro;
using UltimateCore;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Action = UltimateCore.Action;

/// <summary>
/// 008's UI through the start's desktop interface: row views, contents list, tree, selection
/// panels, file browser, tabs.
/// </summary>
public class Part008UITests
{
    /// <summary>
    /// The start's scene with a set under the root (a float, a bool, a chooser, a Vector3, a colour
    /// and an action), selected globally so the contents list shows its rows.
    /// </summary>
    static TestControllablesSet NewScene(out Transform listContent)
    {
        // Resetting the loop and clearing undo state first keeps queued work and undo entries from
        // an earlier test out of this one.
        EngineLoop.Reset();
        UndoManager.ClearStateChanges();
        Program.BuildScene();
        GameObject go = new GameObject("Test");
        // Parenting under Root puts the set under the container that the tree and contents list
        // are built from.
        go.transform.SetParent(GameObject.Find("Root").transform);
        TestControllablesSet set = go.AddComponent<TestControllablesSet>();
        set.autoGenerateFloatCount = 1;
        set.autoGenerateBoolCount = 1;
        set.autoGenerateStringChooserCount = 1;
        set.autoGenerateVector3Count = 1;
        set.autoGenerateColorCount = 1;
        // RebuildParams creates the params from the counts above; the tests find them by ids such
        // as TestParamFloat0, the type name plus an index.
        set.RebuildParams();
        set.RegisterAction(new Action(set, "go", "Test", "Go"));
        // Global selection makes Contents show this set, and the Step lets the list build its rows
        // before its content transform is read.
        set.GlobalSelect();
        EngineLoop.Step();
        listContent = GameObject.Find("Contents").GetComponent<ControllablesContentsUI>().scrollView.content;
        return set;
    }

    /// <summary>
    /// Single throws when no row, or more than one row, carries the id, so a missing or duplicated
    /// row fails the test here.
    /// </summary>
    static T Row<T>(Transform listContent, string id) where T : ControllableUI =>
        listContent.GetComponentsInChildren<T>().Single(ui => ui.Controllable.Id == id);

    /// <summary>
    /// Calls the button's click handler with a bare pointer event, so no raycast or screen position
    /// is involved.
    /// </summary>
    static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

    /// <summary>
    /// Types into a field as a user does: focus, text, end of the edit.
    /// </summary>
    static void Type(TMP_InputField field, string text)
    {
        // Bracketing the text change with activate and deactivate makes the end of the edit run,
        // which is where the field commits or rejects the text.
        field.ActivateInputField();
        field.text = text;
        field.DeactivateInputField();
    }

    [Fact]
    public void EachRowTypeBindsBothWaysAndANumberFieldRefusesLetters()
    {
        TestControllablesSet set = NewScene(out Transform list);
        ParamFloat param = (ParamFloat)set.GetParam("TestParamFloat0");
        ParamFloatUI row = Row<ParamFloatUI>(list, param.Id);
        // The binding runs both ways with no Step: slider to param here, then param to slider.
        row.valueSlider.value = 0.5f;
        Assert.Equal(0.5f, param.Value);
        param.Value = 0.25f;
        Assert.Equal(0.25f, row.valueSlider.value);
        // Letters are refused: the param keeps 0.25 and the field goes back to the param's text.
        Type(row.valueInputField, "abc");
        Assert.Equal(0.25f, param.Value);
        Assert.Equal("0.25", row.valueInputField.text);

        ParamBool flag = (ParamBool)set.GetParam("TestParamBool0");
        ParamBoolUI flagRow = Row<ParamBoolUI>(list, flag.Id);
        // Flipping the current value makes the check hold whatever value the bool was generated
        // with.
        flagRow.valueToggle.isOn = !flag.Value;
        Assert.Equal(flagRow.valueToggle.isOn, flag.Value);

        ParamStringChooser chooser = (ParamStringChooser)set.GetParam("TestParamStringChooser0");
        ParamStringChooserUI chooserRow = Row<ParamStringChooserUI>(list, chooser.Id);
        // Index 2 needs the generated chooser to have at least three options.
        chooserRow.valueDropdown.value = 2;
        Assert.Equal(2, chooser.ValueIndex);
        chooser.ValueIndex = 1;
        // Checks the caption text rather than the index, so the shown label itself must follow the
        // param.
        Assert.Equal(chooser.Value, chooserRow.valueDropdown.captionText.text);

        ParamVector3 vector = (ParamVector3)set.GetParam("TestParamVector30");
        Type(Row<ParamVector3UI>(list, vector.Id).valueYInputField, "2");
        Assert.Equal(2f, vector.Value.y);

        ParamColor color = (ParamColor)set.GetParam("TestParamColor0");
        // The asserts take the channels in order red then green: index 1 drives g and index 0
        // follows r.
        ColorSlider[] channels = Row<ParamColorUI>(list, color.Id).GetComponentsInChildren<ColorSlider>();
        channels[1].GetComponent<ExtendedSlider>().value = 0.5f;
        // Precision 2 allows for rounding between the slider value and the colour channel.
        Assert.Equal(0.5f, color.Value.g, 2);
        color.Value = new Color(1f, 0f, 0f, 1f);
        Assert.Equal(1f, channels[0].GetComponent<ExtendedSlider>().value);

        int triggered = 0;
        Action action = (Action)set.GetControllables().Single(c => c.Id == "go");
        action.OnTriggered.AddListener(a => triggered++);
        Click(Row<ActionUI>(list, "go").triggerButton);
        Assert.Equal(1, triggered);

        // A bare ControllableUI outside any list, checking that the group text shows the group
        // name given to the action, Tools.
        ControllableUI plain = new GameObject("Plain").AddComponent<ControllableUI>();
        plain.groupNameText = plain.gameObject.AddComponent<TextMeshProUGUI>();
        plain.Controllable = new Action(set, "tool", "Test", "Tool", "Tools", null, true);
        Assert.Equal("Tools", plain.groupNameText.text);
    }

    [Fact]
    public void ContentsListShowsTheSelectedSetAndFollowsTheFilter()
    {
        TestControllablesSet set = NewScene(out Transform list);
        // At the start there is one row per controllable, since none is hidden yet.
        Assert.Equal(set.GetControllables().Count(), list.GetComponentsInChildren<ControllableUI>().Length);

        // Hiding takes effect only after a Step; turning on ShowHidden then brings the row back
        // while the param stays hidden.
        set.GetParam("TestParamBool0").Visible = false;
        EngineLoop.Step();
        Assert.DoesNotContain(list.GetComponentsInChildren<ControllableUI>(), ui => ui.Controllable.Id == "TestParamBool0");

        GameObject.Find("ShowHidden").GetComponent<Toggle>().isOn = true;
        EngineLoop.Step();
        Assert.Contains(list.GetComponentsInChildren<ControllableUI>(), ui => ui.Controllable.Id == "TestParamBool0");
    }

    [Fact]
    public void SelectingInTheTreeSelectsGloballyAndIsUndoable()
    {
        TestControllablesSet set = NewScene(out _);
        ControllablesSet tabs = GameObject.Find("Tabs").GetComponent<ControllablesSet>();
        // Finds the tree row bound to the Tabs set; Single fails if the tree shows that set more
        // than once.
        ControllablesSetUI tabsRow = GameObject.Find("Tree").GetComponentsInChildren<ControllablesSetUI>().Single(ui => ui.ControllablesSet == tabs);

        Click(tabsRow.globalSelectButton);
        Assert.Same(tabs, ControllablesSet.GlobalSelectedControllablesSet);
        Assert.Same(tabs, GameObject.Find("Contents").GetComponent<ControllablesContentsUI>().ControllablesSet);

        // Undo returning the test set as the global selection shows the tree click was recorded as
        // one undoable step.
        UndoManager.Undo();
        Assert.Same(set, ControllablesSet.GlobalSelectedControllablesSet);
    }

    [Fact]
    public void SelectedControllablePanelFollowsTheSelection()
    {
        TestControllablesSet set = NewScene(out Transform list);
        Transform panel = GameObject.Find("Selected Controllable").transform;

        Click(Row<ParamBoolUI>(list, "TestParamBool0").globalSelectButton);
        Assert.Equal("TestParamBool0", panel.GetComponentInChildren<ParamBoolUI>().Controllable.Id);

        Click(Row<ActionUI>(list, "go").globalSelectButton);
        // The Step lets the panel replace the bool row before the check that it is gone.
        EngineLoop.Step();
        Assert.Null(panel.GetComponentInChildren<ParamBoolUI>());
        Assert.Equal("go", panel.GetComponentInChildren<ActionUI>().Controllable.Id);
    }

    [Fact]
    public void FileBrowserListsJsonFilesAndHandsBackTheChosenPath()
    {
        NewScene(out _);
        // Backslashes become forward slashes so the expected path matches the one the browser
        // hands back.
        string folder = Directory.CreateTempSubdirectory().FullName.Replace('\\', '/');
        File.WriteAllText(folder + "/scene.json", "{}");
        File.WriteAllText(folder + "/notes.txt", "");
        FileBrowserContentsUI browser = GameObject.Find("File Browser").GetComponent<FileBrowserContentsUI>();
        string chosen = null;

        // With the json filter, notes.txt must not be listed, which the Single below checks.
        browser.RequestLoadFileFromFolder(folder, path => chosen = path, "json");
        EngineLoop.Step();
        FileBrowserFileItemUI row = browser.scrollView.content.GetComponentsInChildren<FileBrowserFileItemUI>().Single();
        Assert.Equal("scene.json", row.nameText.text);
        Click(row.button);

        Assert.Equal(folder + "/scene.json", chosen);
        // Choosing a file also closes the browser container.
        Assert.False(browser.browserContainer.gameObject.activeSelf);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void TabsAddRenameAndRemove()
    {
        NewScene(out _);
        TabbedPanels tabs = GameObject.Find("Tabs").GetComponent<TabbedPanels>();
        Transform panels = tabs.panelContainer;

        // The scene starts with one panel named 1; adding creates 2, and the first panel is
        // hidden.
        Click(tabs.addPanelButton);
        Assert.Equal(new[] { "1", "2" }, Enumerable.Range(0, panels.childCount).Select(i => panels.GetChild(i).name));
        Assert.False(panels.GetChild(0).gameObject.activeSelf);

        // The last toggle is the new tab; passing true includes inactive children, so a hidden
        // rename field is still found.
        Toggle tab = tabs.tabSelector.togglesContainer.GetComponentsInChildren<Toggle>().Last();
        Type(tab.GetComponentInChildren<TMP_InputField>(true), "Lights");
        Assert.Equal("Lights", panels.GetChild(1).name);
        Assert.Equal("Lights", tabs.tabSelector.SelectedOption);

        ((Action)tabs.GetControllables().Single(c => c.Id == "RemovePanel" && c.Group.Id == "Lights")).TriggerInteractive();
        // Removal shows up only after a Step. The action is picked by its group id, which has
        // followed the rename to Lights.
        EngineLoop.Step();
        Assert.Equal(new[] { "1" }, Enumerable.Range(0, panels.childCount).Select(i => panels.GetChild(i).name));
    }

    /// <summary>A pointer at fraction t along a slider's track (the canvas is a screen-space overlay).</summary>
    static PointerEventData At(Slider slider, float t)
    {
        // The track starts at rect.x in local space. For example, x -100, width 200 and t 0.25
        // give local x -50, which is then turned into world space; that equals screen space on an
        // overlay canvas.
        Rect rect = ((RectTransform)slider.transform).rect;
        Vector3 point = slider.transform.TransformPoint(new Vector3(rect.x + t * rect.width, 0f, 0f));
        return new PointerEventData(EventSystem.current) { position = new Vector2(point.x, point.y) };
    }

    static ControllablesSet SelectSystemSet<T>() where T : ControllablesSet
    {
        // Takes the first set of the requested type under System and selects it, so the contents
        // list shows its rows.
        ControllablesSet set = GameObject.Find("System").GetComponent<ControllablesSetContainer>().ControllablesSets.OfType<T>().First();
        set.GlobalSelect();
        EngineLoop.Step();
        return set;
    }

    [Fact]
    public void ShownRowsWriteNothingIntoTheirParamsAndTypedValuesHold()
    {
        NewScene(out Transform list);
        // Showing a set's rows must write nothing back, so the camera's field of view stays as it
        // was.
        float fov = Camera.main.fieldOfView;
        SelectSystemSet<UltimateControl.CameraControllablesSet>();
        Assert.Equal(fov, Camera.main.fieldOfView);

        TMP_InputField field = Row<ParamFloatUI>(list, "fov").valueInputField;
        // Types 500 and then 70; whatever the first value became, the last typed value must hold.
        Type(field, "500");
        Type(field, "70");
        Assert.Equal(70f, Camera.main.fieldOfView);
    }

    [Fact]
    public void PressOnASliderTrackThenDragIsOneUndoStep()
    {
        NewScene(out Transform list);
        Light light = SelectSystemSet<SOLVEREN.LightControllablesSet>().GetComponent<Light>();
        float before = light.intensity;
        ExtendedSlider slider = (ExtendedSlider)Row<ParamFloatUI>(list, "intensity").valueSlider;
        // Pressing at 25% jumps the value and dragging moves it to 60%, yet a single Undo must
        // restore the value from before the press.
        slider.OnPointerDown(At(slider, 0.25f));
        slider.OnDrag(At(slider, 0.6f));
        slider.OnPointerUp(At(slider, 0.6f));
        Assert.NotEqual(before, light.intensity);

        UndoManager.Undo();
        Assert.Equal(before, light.intensity);
    }

    [Fact]
    public void TwoSerializedSourcesCanBeClearedWithoutEndlessRecursion()
    {
        TestControllablesSet set = NewScene(out _);
        ControllablesSetContainer root = GameObject.Find("Root").GetComponent<ControllablesSetContainer>();
        GameObject panel = new GameObject("Panel");
        panel.SetActive(false);
        ControllablesContentsUI contents = panel.AddComponent<ControllablesContentsUI>();
        // Both private serialized fields are set while the object is inactive, so they are already
        // in place when the component is enabled.
        typeof(ControllablesContentsUI).GetField("_controllablesSetContainer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(contents, root);
        typeof(ControllablesContentsUI).GetField("_controllablesSet", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(contents, set);
        panel.SetActive(true);

        // Clearing the set must return without the two sources resetting each other in a loop and
        // must leave the container in place.
        contents.ControllablesSet = null;
        Assert.Same(root, contents.ControllablesSetContainer);
        // Destroying the panel and stepping also runs the component's teardown with both sources
        // set.
        Object.Destroy(panel);
        EngineLoop.Step();
    }

    [Fact]
    public void ADraggedSelectedRowIsNotDestroyedByTheNextSelection()
    {
        TestControllablesSet set = NewScene(out _);
        SelectedControllableUI selected = GameObject.Find("Selected Controllable").GetComponent<SelectedControllableUI>();
        // Adding Draggable to the prefab makes the row spawned from it draggable.
        selected.boolParamPrefab.gameObject.AddComponent<UltimateUtilities.Draggable>();
        Param flag = set.GetControllables().OfType<ParamBool>().First();
        selected.SetSelectedControllable(flag);
        UltimateUtilities.Draggable row = selected.selectedControllableContainer.GetComponentInChildren<UltimateUtilities.Draggable>();
        row.OnBeginDrag(new PointerEventData(EventSystem.current) { pointerDrag = row.gameObject });

        // After the selection is cleared and the loop steps, the dragged row must still exist;
        // Unity's overloaded comparison reports a destroyed object as null.
        selected.SetSelectedControllable(null);
        EngineLoop.Step();
        Assert.True(row != null);
    }
}
