/*
 * Drives the UltimateUtilities components through a simulated engine loop: EngineLoop.Step
 * advances one frame and Reset clears all engine state between tests. Each test builds a small
 * RectTransform hierarchy with the UI helper, calls pointer handlers directly with hand-made
 * PointerEventData and asserts on what is visible afterwards: rows created, colours, values,
 * parents or destroyed objects. Tests that need an EventSystem, the popup UI or the Addressables
 * manager build the program's scene first. Many effects, such as Destroy calls and scroll view
 * layout, appear only after a Step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TMPro;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// UltimateUtilities (005): scroll views, sliders, colour picker, selectors, drag and drop, popups, JSON,
/// Addressables, drawers, texture cache and the node manager.
/// </summary>
public class Part005Tests
{
    /// <summary>
    /// Runs before every test, because xUnit creates a new instance of the class for each one.
    /// </summary>
    public Part005Tests() => EngineLoop.Reset();

    /// <summary>
    /// SetParent is called with worldPositionStays set to false so the size is not altered; a null
    /// parent leaves the object at the root.
    /// </summary>
    static GameObject UI(string name, Transform parent = null, float w = 100, float h = 20)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        return go;
    }

    /// <summary>
    /// No EventSystem is attached; pointerDrag names the dragged object, which drop targets read to
    /// decide what arrived.
    /// </summary>
    static PointerEventData Pointer(GameObject drag = null) => new PointerEventData(null) { pointerDrag = drag };

    /// <summary>Rows of 20 units, row i indented i levels; records which rows are shown.</summary>
    class Rows : TreeScrollViewController
    {
        public int count;
        public RectTransform prefab;
        /// <summary>
        /// Filled and emptied by the create and destroy callbacks, so it always holds the rows the
        /// view currently keeps alive.
        /// </summary>
        public readonly Dictionary<int, RectTransform> shown = new Dictionary<int, RectTransform>();
        public int GetItemCount() => count;
        public float GetTotalSize() => count * 20f;
        public float GetIndexPosition(int index) => index * 20f;
        /// <summary>
        /// Maps a 0..1 scroll value onto a row and clamps it to the last row; with 10 rows, 1.0
        /// gives 200 / 20 = 10, clamped to 9.
        /// </summary>
        public int FindIndexForScrollValue(float scrollValue) => Mathf.Min((int)(scrollValue * GetTotalSize() / 20f), count - 1);
        public RectTransform GetItemPrefab(int index) => prefab;
        public void ItemCreated(RectTransform item, int index) => shown[index] = item;
        public void ItemWillBeDestroyed(RectTransform item, int index) => shown.Remove(index);
        /// <summary>
        /// Each row's indent level equals its index, so row 2 is indented two levels.
        /// </summary>
        public int GetIndentLevel(int index) => index;
    }

    static Rows ScrollView<T>(out T view) where T : OptimizedScrollView
    {
        GameObject go = UI("View");
        view = go.AddComponent<T>();
        // The content is 50 units tall, room for two and a half 20-unit rows.
        view.content = (RectTransform)UI("Content", go.transform, 100, 50).transform;
        Rows rows = new Rows { count = 10, prefab = (RectTransform)UI("Row").transform };
        view.Controller = rows;
        view.InvalidateData();
        // The view builds its rows during a frame, so one Step is needed before the test can
        // inspect them.
        EngineLoop.Step();
        return rows;
    }

    [Fact]
    public void ScrollView_ShowsOnlyTheRowsInViewAndFollowsScrollAndCount()
    {
        Rows rows = ScrollView(out OptimizedScrollView view);
        // Rows 0 to 2 cover 0 to 60 units and so overlap the 50-unit content; row 3 does not.
        Assert.Equal(new[] { 0, 1, 2 }, new SortedSet<int>(rows.shown.Keys));

        view.ScrollValue = 1f;
        EngineLoop.Step();
        // Scrolling to the end replaces the rows, and only the last three remain alive.
        Assert.Equal(new[] { 7, 8, 9 }, new SortedSet<int>(rows.shown.Keys));
        Assert.Equal(-10f, rows.shown[8].anchoredPosition.y, 3);

        rows.count = 2;
        view.InvalidateData();
        EngineLoop.Step();
        // After the count drops to 2 and the data is invalidated, rows at index 2 and above are
        // destroyed.
        Assert.Equal(new[] { 0, 1 }, new SortedSet<int>(rows.shown.Keys));
    }

    [Fact]
    public void TreeScrollView_IndentsRowsByLevel()
    {
        Rows rows = ScrollView(out TreeScrollView view);
        // The test expects 5 plus 20 units per indent level, which is 45 for row 2.
        Assert.Equal(5f + 2 * 20f, rows.shown[2].offsetMin.x, 3);
    }

    /// <summary>Accepts respawnables and records inserts and the temp gap.</summary>
    class EditableRows : Rows, EditableOptimizedScrollViewController
    {
        public readonly List<(Respawnable, int)> inserted = new List<(Respawnable, int)>();
        public float gap;
        /// <summary>
        /// Floors a position to a row; 25 falls in row 1.
        /// </summary>
        public int FindInsertIndexForPosition(float position) => (int)(position / 20f);
        /// <summary>
        /// Only respawnables whose name starts with "Ok" are accepted, which the second half of the
        /// test relies on.
        /// </summary>
        public bool IsItemCompatible(Respawnable item) => item.name.StartsWith("Ok");
        public void InsertItem(Respawnable item, int index) => inserted.Add((item, index));
        public void SetTempSpace(float height, int index) => gap = height;
        public void ClearTempSpace() => gap = 0;
        public void RemoveItem(int index) { }
    }

    [Fact]
    public void EditableScrollView_TakesCompatibleDropsAtThePointerAndIgnoresOthers()
    {
        GameObject go = UI("List", null, 100, 100);
        EditableOptimizedScrollView view = go.AddComponent<EditableOptimizedScrollView>();
        view.content = (RectTransform)go.transform;
        EditableRows rows = new EditableRows { count = 3, prefab = (RectTransform)UI("Row").transform };
        view.EditableController = rows;
        // The drop area is not added by the test, so the editable view must supply it itself.
        RespawnableDropArea area = go.GetComponent<RespawnableDropArea>();
        Respawnable ok = UI("Ok", UI("Canvas").AddComponent<Canvas>().transform).AddComponent<Respawnable>();
        // The prefab's height of 30 is what the view should reserve as the temporary gap while
        // hovering.
        ok.prefab = (RectTransform)UI("Prefab", null, 100, 30).transform;
        // Begin drag is called first, so the area treats the item as being dragged when the
        // pointer enters.
        ok.OnBeginDrag(Pointer());
        PointerEventData at = Pointer(ok.gameObject);
        at.position = new Vector2(0, 50 - 25);

        area.OnPointerEnter(at);
        area.OnPointerMove(at);
        // Moving over the list opens a gap equal to the prefab height.
        Assert.Equal(30f, rows.gap);
        area.OnDrop(at);
        ok.OnEndDrag(at);
        EngineLoop.Step();
        // Exactly one insert arrives, at index 1, and ending the drag removes the gap again.
        Assert.Equal((ok, 1), Assert.Single(rows.inserted));
        Assert.Equal(0f, rows.gap);
        // Unity's overloaded == reports a destroyed object as null, so this checks the accepted
        // item still exists after the frame.
        Assert.True(ok != null);

        Respawnable other = UI("Other").AddComponent<Respawnable>();
        other.gameObject.AddComponent<Canvas>();
        other.OnBeginDrag(Pointer());
        area.OnPointerEnter(Pointer(other.gameObject));
        area.OnPointerMove(Pointer(other.gameObject));
        area.OnDrop(Pointer(other.gameObject));
        other.OnEndDrag(Pointer(other.gameObject));
        EngineLoop.Step();
        Assert.Single(rows.inserted);
        // The incompatible item is not inserted and is destroyed at the end of the frame.
        Assert.True(other == null);
    }

    [Fact]
    public void Sliders_ExtendedReportsPressesSnapbackReturnsToZeroTwoDClamps()
    {
        SnapbackSlider snap = UI("Snap").AddComponent<SnapbackSlider>();
        snap.minValue = -1;
        List<string> seen = new List<string>();
        snap.onPointerDown.AddListener(s => seen.Add("down"));
        snap.onPointerUp.AddListener(s => seen.Add("up " + s.value));
        snap.value = 0.7f;
        snap.OnPointerDown(Pointer());
        snap.OnPointerUp(Pointer());
        // Pointer up reports value 0 even though the value was 0.7 and the minimum is -1, so
        // snapback returns to zero rather than to the minimum.
        Assert.Equal(new[] { "down", "up 0" }, seen);

        TwoDSlider pad = UI("Pad").AddComponent<TwoDSlider>();
        List<Vector2> changes = new List<Vector2>();
        pad.onValueChanged.AddListener((x, y) => changes.Add(new Vector2(x, y)));
        // With the default 0..1 range, (2,-1) clamps to (1,0), giving the first event.
        pad.valueXY = new Vector2(2f, -1f);
        // Changes x to 0.25 without an event. Raising the max to 4 keeps 0.25 in range and raises
        // none. Switching on whole numbers rounds it to 0, giving the second event (0,0).
        pad.SetValueXWithoutNotify(0.25f);
        pad.maxValue = 4;
        pad.wholeNumbers = true;
        // The new Y value 2.6 is rounded to 3 because whole numbers are on.
        pad.valueY = 2.6f;
        Assert.Equal(new[] { new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, 3f) }, changes);
    }

    [Fact]
    public void ColorPicker_KeepsRgbAndHsvInStepAndKeepsHueOfGreys()
    {
        ColorPicker picker = new GameObject("Picker").AddComponent<ColorPicker>();
        List<Color> edits = new List<Color>();
        picker.OnColorChanged.AddListener(edits.Add);
        picker.CurrentColor = new Color(1f, 0f, 0f, 0.5f);
        // Red with alpha 0.5 has hue 0, full saturation and full value.
        Assert.Equal((0f, 1f, 1f), (picker.H, picker.S, picker.V));

        picker.AssignColor(ColorPicker.ColorValues.Hue, 1f / 3f);
        // A hue of one third gives pure green, and the alpha of 0.5 is kept.
        Assert.Equal(new Color(0f, 1f, 0f, 0.5f), picker.CurrentColor);
        picker.CurrentColor = new Color(0.5f, 0.5f, 0.5f);
        // Grey has no hue of its own, so the earlier hue of one third is kept while saturation
        // drops to 0.
        Assert.Equal((1f / 3f, 0f, 0.5f), (picker.H, picker.S, picker.V));

        picker.AssignColor(ColorPicker.ColorValues.B, 1f);
        // (0.5,0.5,1) has value 1, saturation (1 - 0.5) / 1 = 0.5, and lies at 240 degrees, which
        // is hue 2/3.
        Assert.Equal((2f / 3f, 0.5f, 1f), (picker.H, picker.S, picker.V));
        // Only the two AssignColor calls raised OnColorChanged; setting CurrentColor did not.
        Assert.Equal(2, edits.Count);
    }

    [Fact]
    public void ColorWidgets_FollowThePickerAndWriteBackToIt()
    {
        GameObject go = new GameObject("Widgets");
        // The object stays inactive while references are wired, so the widgets initialise with the
        // picker already set once it is activated.
        go.SetActive(false);
        ColorPicker picker = go.AddComponent<ColorPicker>();
        ColorSlider hue = UI("Hue", go.transform).AddComponent<ColorSlider>();
        hue.type = ColorPicker.ColorValues.Hue;
        // The field is private and is set by reflection under its own name.
        typeof(ColorSlider).GetField("colorPicker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(hue, picker);
        ColorSVTwoDSlider sv = UI("SV", go.transform).AddComponent<ColorSVTwoDSlider>();
        sv.colorPicker = picker;
        go.SetActive(true);
        picker.CurrentColor = new Color(1f, 0f, 0f);

        hue.GetComponent<ExtendedSlider>().value = 0.5f;
        // Hue 0.5 with full saturation and value is cyan.
        Assert.Equal(new Color(0f, 1f, 1f), picker.CurrentColor);
        sv.GetComponent<TwoDSlider>().valueXY = new Vector2(1f, 0.5f);
        // Saturation 1 and value 0.5 at hue 0.5 halve the cyan.
        Assert.Equal(new Color(0f, 0.5f, 0.5f), picker.CurrentColor);

        picker.CurrentColor = new Color(1f, 1f, 0f);
        // Yellow sits at 60 degrees, which is 1/6 of the hue range.
        Assert.Equal(1f / 6f, hue.GetComponent<ExtendedSlider>().value, 5);
        picker.Interactable = false;
        Assert.False(sv.GetComponent<TwoDSlider>().interactable);
    }

    [Fact]
    public void ColorSliderImage_CachesItsGradientAndCacheReplacementDestroysTheOld()
    {
        // Two images end up holding one cached texture, stored under the key the test asserts.
        ColorSliderImage a = UI("A").AddComponent<ColorSliderImage>();
        a.type = ColorPicker.ColorValues.Hue;
        ColorSliderImage b = UI("B").AddComponent<ColorSliderImage>();
        Texture2D red = (Texture2D)a.GetComponent<RawImage>().texture;
        Assert.Same(red, GeneratedTextureCache.GetTexture("RedRange_For_G_0_B_0_Size_256x1"));
        Assert.Same(b.GetComponent<RawImage>().texture, red);

        GeneratedTextureCache.CacheTexture("RedRange_For_G_0_B_0_Size_256x1", new Texture2D(1, 1));
        EngineLoop.Step();
        // Caching a new texture under the same key destroys the old one once the frame ends.
        Assert.True(red == null);
        GeneratedTextureCache.ClearCache();
        Assert.Null(GeneratedTextureCache.GetTexture("RedRange_For_G_0_B_0_Size_256x1"));
    }

    [Fact]
    public void ToggleGroupSelector_AddsSelectsRenamesAndRejectsDuplicates()
    {
        ToggleGroupSelector selector = new GameObject("Tabs").AddComponent<ToggleGroupSelector>();
        selector.toggleGroup = selector.gameObject.AddComponent<ToggleGroup>();
        selector.togglesContainer = (RectTransform)UI("Container").transform;
        GameObject template = UI("Template");
        template.AddComponent<Toggle>();
        UI("Label", template.transform).AddComponent<TextMeshProUGUI>();
        UI("Rename", template.transform).AddComponent<TMP_InputField>().gameObject.SetActive(false);
        template.SetActive(false);
        selector.toggleTemplate = (RectTransform)template.transform;
        List<string> selected = new List<string>();
        selector.OnSelectedOptionChanged.AddListener(s => selected.Add(s.SelectedOption));

        selector.SetOptions(new[] { "A", "B", "A" });
        // The duplicate "A" is skipped, so only two toggles are created.
        Assert.Equal(2, selector.togglesContainer.childCount);
        Toggle[] toggles = selector.togglesContainer.GetComponentsInChildren<Toggle>();
        toggles[1].isOn = true;
        // Selecting "A" by name switches off toggle 1, the "B" toggle.
        selector.SelectedOption = "A";
        Assert.False(toggles[1].isOn);

        // Ending an edit in the hidden rename field renames option B to "C".
        toggles[1].GetComponentInChildren<TMP_InputField>(true).onEndEdit.Invoke("C");
        selector.SelectedOption = "C";
        Assert.Equal("C", toggles[1].GetComponentInChildren<TMP_Text>().text);
        // One change event fires per selection: B when its toggle came on, then A, then the
        // renamed C.
        Assert.Equal(new[] { "B", "A", "C" }, selected);
        // Adding a name that already exists is refused.
        Assert.False(selector.AddOption("C"));
    }

    [Fact]
    public void DragAndDrop_BucketTakesDraggableRespawnCopiesAndTrashDestroys()
    {
        Canvas canvas = UI("Canvas", null, 400, 400).AddComponent<Canvas>();
        Draggable card = UI("Card", canvas.transform).AddComponent<Draggable>();
        DropBucket bucket = UI("Bucket", canvas.transform).AddComponent<DropBucket>();
        bucket.dropArea = (RectTransform)UI("Inside", bucket.transform).transform;
        card.OnBeginDrag(Pointer());
        bucket.OnPointerEnter(Pointer(card.gameObject));
        // Entering the bucket while a draggable is being dragged turns it yellow.
        Assert.Equal(Color.yellow, bucket.GetComponent<Image>().color);
        bucket.OnDrop(Pointer(card.gameObject));
        card.OnEndDrag(Pointer(card.gameObject));
        // A drop reparents the card into the bucket's inner drop area, and its highlight is
        // cleared.
        Assert.Same(bucket.dropArea, card.transform.parent);
        Assert.NotEqual(Color.yellow, bucket.GetComponent<Image>().color);

        Respawnable source = UI("Source", canvas.transform).AddComponent<Respawnable>();
        source.prefab = (RectTransform)UI("Item").AddComponent<Respawnable>().transform;
        source.spawnCopyOnDrag = true;
        Respawnable copy = null;
        source.OnRespawnableCopyCreated.AddListener(r => copy = r);
        PointerEventData drag = Pointer(source.gameObject);
        source.OnBeginDrag(drag);
        // With spawnCopyOnDrag set, the copy takes over the drag: pointerDrag is redirected to it
        // and the source stops dragging.
        Assert.True(copy.IsDragging && drag.pointerDrag == copy.gameObject && !source.IsDragging);

        RespawnableTrash trash = UI("Trash", canvas.transform).AddComponent<RespawnableTrash>();
        trash.OnDrop(drag);
        copy.OnEndDrag(drag);
        EngineLoop.Step();
        // The trash destroys the dropped copy at the end of the frame and leaves the source alone.
        Assert.True(copy == null && source != null);
    }

    [Fact]
    public void PopupMessages_NewestShownPanelHiddenWhenNoneLeft()
    {
        Program.BuildScene();
        EngineLoop.Step();
        PopupMessagingUI ui = GameObject.Find("PopupMessaging").GetComponent<PopupMessagingUI>();
        Assert.False(ui.messagePanel.activeSelf);

        string saving = PopupMessaging.RegisterMessage("Saving: scene");
        string loading = PopupMessaging.RegisterMessage("Loading");
        // The most recently registered message is the one shown.
        Assert.Equal("Loading", ui.messageText.text);
        PopupMessaging.DeregisterMessage(loading);
        Assert.Equal("Saving: scene", ui.messageText.text);
        Assert.True(ui.messagePanel.activeSelf);
        PopupMessaging.DeregisterMessage(saving);
        // Once the last message is removed, the text is cleared and the panel hidden.
        Assert.Equal("", ui.messageText.text);
        Assert.False(ui.messagePanel.activeSelf);
        // An empty message is not registered and gives no id.
        Assert.Null(PopupMessaging.RegisterMessage(""));
    }

    [Fact]
    public void Json_ParseEditPrintRoundTripInvariantCultureWithMissingKeys()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // German formatting uses a comma as the decimal separator, so the round trip proves
        // numbers are printed and parsed with invariant formatting.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            JSONClass jc = JSON.Parse("{\"name\": \"pose \\\"A\\\"\", \"nodes\": [{\"x\": 1.5}, \"tag\"], \"on\": true}").AsObject;
            // A missing key compares equal to null and casts to a null string, yet HasKey shows no
            // key was added by reading it.
            Assert.True(jc["missing"] == null);
            Assert.Null((string)jc["missing"]);
            Assert.Null(jc["name"].AsArray);
            Assert.False(jc.HasKey("missing"));

            jc["nodes"][0]["y"].AsFloat = -0.25f;
            // Assigning through two missing keys creates the nested object {"deep":"x"}.
            jc["made"]["deep"] = "x";
            jc.Remove("on");
            string text = jc.ToString("");
            JSONNode back = JSONNode.Parse(text);
            Assert.Equal(jc.ToString(), back.ToString());
            Assert.Equal("{\"name\":\"pose \\\"A\\\"\",\"nodes\":[{\"x\":1.5,\"y\":-0.25},\"tag\"],\"made\":{\"deep\":\"x\"}}", back.ToString());
            Assert.Equal(1.5f, back["nodes"][0]["x"].AsFloat);
            List<string> items = new List<string>();
            foreach (JSONNode n in back["nodes"].AsArray)
                items.Add(n);
            // Cast to string, an object element gives "" and a string element gives its text.
            Assert.Equal(new[] { "", "tag" }, items);
        }
        finally
        {
            // The culture is restored even if an assertion fails, so later tests are not affected.
            Thread.CurrentThread.CurrentCulture = culture;
        }
        // An incomplete value makes Parse throw FormatException.
        Assert.Throws<System.FormatException>(() => JSON.Parse("{\"a\": }"));
    }

    class Loader : MonoBehaviour
    {
        public AsyncOperationHandle<Material> found, missing;
        public IEnumerator Load()
        {
            // Loads start only after initialisation, so both handles are requested from a ready
            // system.
            yield return AddressablesManager.WaitForInitialized();
            found = Addressables.LoadAssetAsync<Material>(new AssetReference("guid-1"));
            yield return found;
            missing = Addressables.LoadAssetAsync<Material>("nowhere");
            yield return missing;
        }
    }

    [Fact]
    public void AddressablesManager_InitializesThenLoadsRegisteredKeysAndFailsUnknownOnes()
    {
        Material material = new Material((Shader)null);
        // Makes "guid-1" loadable; "nowhere" is never registered.
        StandInCatalog.Register("guid-1", material);
        Program.BuildScene();
        bool ready = false;
        AddressablesManager.AddCallAfterInit(() => ready = true);
        Loader loader = new GameObject("Loader").AddComponent<Loader>();
        loader.StartCoroutine(loader.Load());
        // A single frame is enough for initialisation, the queued callback and both loads to
        // finish.
        EngineLoop.Step();

        Assert.True(ready && AddressablesManager.IsAvailable);
        Assert.Same(material, loader.found.Result);
        Assert.Equal(AsyncOperationStatus.Failed, loader.missing.Status);
    }

    class InitProbe : AddressablesManager
    {
        /// <summary>
        /// Clears the protected static flag so the next scene build has to initialise again.
        /// </summary>
        public static void Forget() => addressablesWasInit = false;
    }

    [Fact]
    public void AddressablesManager_RunsAQueuedCallbackOnceThoughTheSceneIsBuiltAgain()
    {
        InitProbe.Forget();
        int runs = 0;
        AddressablesManager.AddCallAfterInit(() => runs++);
        Program.BuildScene();
        EngineLoop.Step();
        EngineLoop.Reset();
        Program.BuildScene();
        EngineLoop.Step();
        // The callback was queued once, so it runs once even though the scene is built again after
        // a reset.
        Assert.Equal(1, runs);
    }

    [Fact]
    public void OptimizedScrollView_HeldStillDragDoesNotFlingOnRelease()
    {
        ScrollView(out OptimizedScrollView view);
        PointerEventData at(float y) => new PointerEventData(null) { position = new Vector2(50f, y) };
        view.OnInitializePotentialDrag(at(10f));
        view.OnBeginDrag(at(10f));
        view.OnDrag(at(20f));
        EngineLoop.Step();
        // Holding the pointer still for 30 frames before release should leave no speed to fling
        // with.
        EngineLoop.Run(30);
        view.OnEndDrag(at(20f));
        float released = view.ScrollValue;
        EngineLoop.Run(30);
        // The scroll value must not change after release.
        Assert.Equal(released, view.ScrollValue);
    }

    class ProbeLine : LineDrawer
    {
        public ProbeLine(List<Vector3> points) : base(LineType.LineStrip, points, null) { }
        /// <summary>
        /// Exposes the protected mesh so the test can read its vertices and indices.
        /// </summary>
        public Mesh Mesh => mesh;
    }

    [Fact]
    public void Drawers_LineFollowsItsPointsAndWireCubeBuildsItsMatrix()
    {
        List<Vector3> points = new List<Vector3> { Vector3.zero, Vector3.up };
        ProbeLine line = new ProbeLine(points);
        // The drawer keeps the list itself, so a point added after construction appears after
        // Update.
        points.Add(Vector3.right);
        line.Update();
        Assert.Equal(points.ToArray(), line.Mesh.vertices);
        Assert.Equal(new[] { 0, 1, 2 }, line.Mesh.GetIndices(0));
        Assert.Equal(MeshTopology.LineStrip, line.Mesh.GetTopology(0));

        WireCubeDrawer cube = new WireCubeDrawer(0.5f, null);
        cube.Position = new Vector3(1, 2, 3);
        cube.Rotation = Quaternion.Euler(0, 90, 0);
        // The cube matrix is built from position and rotation with unit scale; the size of 0.5 is
        // not part of it.
        Assert.Equal(Matrix4x4.TRS(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), Vector3.one), cube.matrix);
    }

    [Fact]
    public void MultiGameObjectManager_BindsNodesByNameLinksParentsAndCopies()
    {
        GameObject root = new GameObject("Root");
        MultiGameObjectManager manager = root.AddComponent<MultiGameObjectManager>();
        GameObject hip = new GameObject("Hip");
        hip.transform.SetParent(root.transform);
        new GameObject("Spine").transform.SetParent(hip.transform);
        new GameObject("Head").transform.SetParent(GameObject.Find("Spine").transform);

        MultiGameObjectNode hipNode = manager.AddNode();
        hipNode.NodeName = "Hip";
        MultiGameObjectNode headNode = manager.AddNode();
        headNode.NodeName = "Head";
        // Head's parent node is Hip, because Spine, the object between them, has no node.
        manager.SyncParentChildRelationships();
        Assert.Same(hip, hipNode.ConnectedGameObject);
        Assert.Same(hipNode, headNode.ParentNode);
        Assert.True(MultiGameObjectNode.IsRelated(headNode, hipNode));

        headNode.MoveUp();
        // MoveUp moves Head ahead of Hip in the node list.
        Assert.Same(headNode, manager.nodes.First.Value);
        headNode.NodeName = "Nowhere";
        Assert.Null(headNode.ConnectedGameObject);
        // A node whose name matches no object loses its binding, but the manager still reports
        // itself valid.
        Assert.True(manager.CheckNodeValidity());

        GameObject otherHip = new GameObject("Hip");
        otherHip.transform.SetParent(new GameObject("Other").transform);
        MultiGameObjectManager copy = otherHip.transform.parent.gameObject.AddComponent<MultiGameObjectManager>();
        // The copy keeps node order and names and binds them within its own hierarchy, so "Hip"
        // finds otherHip.
        copy.CopyFrom(manager);
        Assert.Equal(new[] { "Nowhere", "Hip" }, new List<MultiGameObjectNode>(copy.nodes).ConvertAll(n => n.NodeName));
        Assert.Same(otherHip, copy.GetNodeByName("Hip").ConnectedGameObject);
    }

    [Fact]
    public void UIUtilities_InputFieldActiveOnlyWhileSelectedAndFocused()
    {
        // Building the scene provides EventSystem.current.
        Program.BuildScene();
        TMP_InputField field = UI("Field").AddComponent<TMP_InputField>();
        Assert.False(UIUtilities.IsInputFieldActive());
        EventSystem.current.SetSelectedGameObject(field.gameObject);
        Assert.True(UIUtilities.IsInputFieldActive());
        // The field is still selected, but without focus it no longer counts as active.
        field.DeactivateInputField();
        Assert.False(UIUtilities.IsInputFieldActive());
    }
}
