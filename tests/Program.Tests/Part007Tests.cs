using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SOLVEREN;
using UltimateCore;
using UltimateSkin;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Action = UltimateCore.Action;

/// <summary>
/// SOLVEREN (007): the add-on catalog, environments, figures, objects and attachments, scene save and
/// restore, the loaders, materials, props, item rows and tools. Each test runs in a fresh temp
/// directory (the program reads Addons/ and writes Saves/ where it runs).
/// </summary>
public class Part007Tests : System.IDisposable
{
    const string Meta = @"{""creator"":""Maker"",""addonName"":""Pack"",""addonVersion"":""1"",""assets"":[
        {""type"":""Environment"",""GUID"":""env"",""assetName"":""Room"",""displayName"":""Room"",""thumbnailGUID"":""roomThumb""},
        {""type"":""Figure"",""GUID"":""fig"",""assetName"":""Doll"",""displayName"":""Doll""},
        {""type"":""AddonGameObject"",""GUID"":""obj"",""assetName"":""Chair"",""displayName"":""Chair""},
        {""type"":""Attachment"",""GUID"":""hat"",""assetName"":""Hat"",""displayName"":""Hat"",""category"":""Hair"",
         ""attachmentFor"":[{""compatibilityID"":""Maker:Head""}]}]}";

    static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "Part007Tests" + System.Environment.ProcessId);

    readonly string startDirectory = Directory.GetCurrentDirectory();

    public void Dispose()
    {
        Directory.SetCurrentDirectory(startDirectory);
        if (Directory.Exists(TempRoot)) Directory.Delete(TempRoot, true);
    }

    /// <summary>
    /// Moves to a fresh temp directory holding the given meta.json files (Addons/&lt;n&gt;/meta.json).
    /// </summary>
    static void NewDirectory(params string[] metas)
    {
        string dir = Path.Combine(TempRoot, Path.GetRandomFileName());
        for (int i = 0; i < metas.Length; i++)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Addons", i.ToString()));
            File.WriteAllText(Path.Combine(dir, "Addons", i.ToString(), "meta.json"), metas[i]);
        }
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        EngineLoop.Reset();
        UndoManager.ClearStateChanges();
    }

    /// <summary>
    /// A placeholder prefab: an object under an inactive holder, so only its copies wake.
    /// </summary>
    static GameObject Prefab(string name, params System.Type[] components)
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform);
        foreach (System.Type type in components) prefab.AddComponent(type);
        return prefab;
    }

    /// <summary>
    /// The start's scene with the test add-on installed: an environment scene holding a container,
    /// a figure with a head receiver, an object, and a hat made for that head. Runs until the
    /// catalog is read.
    /// </summary>
    static AddonManagerControllablesSet NewApp()
    {
        NewDirectory(Meta);
        StandInCatalog.Register("env", new StandInScene(() => new[] { new GameObject("Room", typeof(ControllablesSetContainer)) }));
        GameObject doll = Prefab("Doll", typeof(Figure));
        AttachmentReceiver head = new GameObject("Head").AddComponent<AttachmentReceiver>();
        head.compatibilityID = "Head";
        head.transform.SetParent(doll.transform);
        StandInCatalog.Register("fig", doll);
        StandInCatalog.Register("obj", Prefab("Chair", typeof(AddonGameObject)));
        Attachment hat = Prefab("Hat", typeof(Attachment)).GetComponent<Attachment>();
        hat.attachmentConfigs = new[] { new Attachment.AttachmentConfig { compatibilityID = "Maker:Head" } };
        StandInCatalog.Register("hat", hat.gameObject);
        StandInCatalog.Register("roomThumb", new Texture2D(2, 2));
        Program.BuildScene();
        EngineLoop.Run(3);
        return AddonManagerControllablesSet.singleton;
    }

    /// <summary>
    /// Sets a serialized field as the inspector does (private ones too).
    /// </summary>
    static void Set(object target, string field, object value)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(target, value);
    }

    static T Get<T>(ControllablesSet set, string id) where T : Controllable => (T)set.GetControllables().First(c => c.Id == id);

    static ControllablesSetContainer Root => GameObject.Find("Root").GetComponent<ControllablesSetContainer>();

    static AddonGameObject[] Spawned => Root.GetComponentsInChildren<AddonGameObject>().Where(a => a.transform.parent == Root.transform).ToArray();

    [Fact]
    public void TheAddonMenuListsTheCatalog()
    {
        AddonManagerControllablesSet manager = NewApp();
        ParamToggleItem room = Get<ParamToggleItem>(manager, "env");
        Assert.Equal(("Room", "Maker", "1", "Environment"), (room.DisplayName, room.AuxText1, room.AuxText2, room.AuxText3));
        Assert.Equal("Figure", Get<ActionItem>(manager, "Add fig").AuxText3);
        Assert.Equal("Object", Get<ActionItem>(manager, "Add obj").AuxText3);
        Assert.Equal("Hair", manager.GetAddonMetaData("hat").group);
        Assert.Same(manager.GetAddonMetaData("obj"), manager.GetAddonMetaData("Maker", "Pack", "Chair"));
    }

    [Fact]
    public void TwoVersionsOfOneAddonAreBothIndexed()
    {
        NewDirectory(Meta, Meta.Replace(@"""addonVersion"":""1""", @"""addonVersion"":""2"""));
        Program.BuildScene();
        EngineLoop.Run(4);
        AddonManagerControllablesSet manager = AddonManagerControllablesSet.singleton;
        Assert.Equal("2", manager.GetAddonMetaData("Maker", "Pack", "2", "Doll").addonVersion);
        Assert.Equal("1", manager.GetAddonMetaData("Maker", "Pack", "1", "Doll").addonVersion);
        Assert.Contains(manager.GetControllables(), c => c.Id == "Add fig");
    }

    [Fact]
    public void SpawningAnObjectAndAFigureIsUndoneAndRedone()
    {
        AddonManagerControllablesSet manager = NewApp();
        Get<Action>(manager, "Add obj").TriggerInteractive();
        Get<Action>(manager, "Add fig").TriggerInteractive();
        EngineLoop.Run(3);
        Assert.Equal(new[] { "Chair", "Doll" }, Spawned.Select(a => a.name).OrderBy(n => n));
        AddonGameObject doll = Spawned.First(a => a.name == "Doll");
        Assert.Equal(("fig", "Doll", "Maker"), (doll.AssetGUID, doll.AssetName, doll.AddonCreator));
        Assert.Equal(Root, doll.GetComponent<ControllablesSetContainer>().Container);

        UndoManager.Undo();
        EngineLoop.Run(2);
        Assert.Equal(new[] { "Chair" }, Spawned.Select(a => a.name));
        UndoManager.Redo();
        EngineLoop.Run(3);
        Assert.Equal(2, Spawned.Length);
    }

    [Fact]
    public void AnEnvironmentIsToggledOnAndOff()
    {
        AddonManagerControllablesSet manager = NewApp();
        ParamToggleItem room = Get<ParamToggleItem>(manager, "env");
        room.ValueInteractive = true;
        EngineLoop.Run(3);
        Assert.Equal(("env", "Room"), (manager.LoadedEnvironmentGUID, manager.LoadedEnvironmentDisplayName));
        Assert.Equal("Environment", GameObject.Find("Room").GetComponent<ControllablesSetContainer>().Container.name);

        room.ValueInteractive = false;
        EngineLoop.Run(3);
        Assert.Null(GameObject.Find("Room"));
        Assert.Equal("", manager.LoadedEnvironmentGUID);
        UndoManager.Undo();
        EngineLoop.Run(3);
        Assert.True(room.Value);
        Assert.NotNull(GameObject.Find("Room"));
    }

    [Fact]
    public void TheSpawnGridStartsANewRowEveryTenObjects()
    {
        AddonManagerControllablesSet manager = NewApp();
        for (int i = 0; i < 11; i++) manager.CreateAddonGameObjectAndAutoLoadAttachments("obj");
        EngineLoop.Run(3);
        Assert.Equal(5.4f, GameObject.Find("Spawner9").transform.position.x, 3);
        Vector3 eleventh = GameObject.Find("Spawner10").transform.position;
        Assert.Equal((0f, -0.6f), (eleventh.x, eleventh.z));
    }

    [Fact]
    public void AnAttachmentIsAttachedToACompatibleReceiverAndDetachedWithUndo()
    {
        AddonManagerControllablesSet manager = NewApp();
        manager.CreateAddonGameObjectAndAutoLoadAttachments("fig");
        EngineLoop.Run(3);
        AddonGameObject doll = Spawned[0];
        ParamToggleItem hatToggle = Get<ParamToggleItem>(doll.GetComponent<AttachmentsControllablesSet>(), "hat");
        hatToggle.ValueInteractive = true;
        EngineLoop.Run(3);
        Attachment hat = doll.GetComponentInChildren<Attachment>();
        Assert.Equal("Head", hat.Receiver.name);
        Assert.Equal(doll.GetComponent<ControllablesSetContainer>(), hat.GetComponentInParent<ControllablesSetContainer>());

        hatToggle.ValueInteractive = false;
        Assert.False(hat.IsAttached);
        Assert.False(hat.gameObject.activeSelf);
        UndoManager.Undo();
        Assert.True(hat.IsAttached && hatToggle.Value);
        UndoManager.Undo();
        Assert.False(hat.IsAttached || hatToggle.Value);

        AttachmentReceiver head = doll.GetComponentInChildren<AttachmentReceiver>();
        head.overrideCreatorName = "Other";
        Assert.Equal("Other:Head", head.FullCompatibilityID);
    }

    [Fact]
    public void TheSceneIsSavedAndRestored()
    {
        AddonManagerControllablesSet manager = NewApp();
        Get<ParamToggleItem>(manager, "env").Value = true;
        manager.CreateAddonGameObjectAndAutoLoadAttachments("fig");
        EngineLoop.Run(3);
        Spawned[0].GetComponent<AttachmentsControllablesSet>().AttachAttachmentNonInteractive("hat");
        GameObject.Find("Room").GetComponent<ControllablesSetContainer>().Enabled = false;
        EngineLoop.Run(3);
        manager.loadSaveControllablesSet.Save("Saves/Scene/a.json");

        manager.loadSaveControllablesSet.NewScene();
        EngineLoop.Run(5);
        Assert.Empty(Spawned);
        Assert.Null(GameObject.Find("Room"));
        manager.loadSaveControllablesSet.Load("Saves/Scene/a.json");
        EngineLoop.Run(10);
        Assert.Equal("env", manager.LoadedEnvironmentGUID);
        Assert.False(GameObject.Find("Room").GetComponent<ControllablesSetContainer>().Enabled);
        AddonGameObject doll = Assert.Single(Spawned);
        Assert.Equal("fig", doll.AssetGUID);
        Assert.True(doll.GetComponentInChildren<Attachment>().IsAttached);
        Assert.True(Get<ParamToggleItem>(doll.GetComponent<AttachmentsControllablesSet>(), "hat").Value);
    }

    [Fact]
    public void PrefabAndSceneLoadersLoadByGuidAndByReference()
    {
        NewApp();
        GameObject go = new GameObject("Loaders");
        go.SetActive(false);
        PrefabLoaderFromGUID byGuid = go.AddComponent<PrefabLoaderFromGUID>();
        byGuid.guid = "obj";
        PrefabLoaderFromReference byReference = go.AddComponent<PrefabLoaderFromReference>();
        byReference.prefabReference = new AssetReferenceGameObject("obj");
        SceneLoaderFromReference sceneByReference = go.AddComponent<SceneLoaderFromReference>();
        sceneByReference.sceneReference = new AssetReference("env");
        byGuid.loadOnEnable = byReference.loadOnEnable = sceneByReference.loadOnEnable = true;
        go.SetActive(true);
        EngineLoop.Run(3);
        Assert.Equal(go.transform, byGuid.Instance.transform.parent);
        Assert.Equal("Chair(Clone)", byReference.Instance.name);
        Assert.Equal("Room", Assert.Single(sceneByReference.RootGameObjects).name);

        byGuid.UnloadPrefab();
        sceneByReference.UnloadScene();
        SceneLoaderFromGUID byGuidScene = go.AddComponent<SceneLoaderFromGUID>();
        byGuidScene.LoadScene("env");
        EngineLoop.Run(3);
        Assert.True(byGuid.Instance == null);
        Assert.Null(sceneByReference.RootGameObjects);
        Assert.Equal("Room", Assert.Single(byGuidScene.RootGameObjects).name);
    }

    /// <summary>
    /// A Body whose shell sits in a group (its slot 0 mapped as "Skin") with a "Body" receiver, and
    /// "red" in the catalog: a Lit material whose _BaseColor is red (white by default).
    /// </summary>
    static AttachmentReceiver ABodyAndRedInTheCatalog(out UltimateMeshShell shell)
    {
        Shader lit = new Shader("Lit");
        lit.AddProperty("_BaseColor", ShaderPropertyType.Color, new Vector4(1f, 1f, 1f, 1f));
        Material red = new Material(lit);
        red.SetColor("_BaseColor", new Color(1f, 0f, 0f, 1f));
        StandInCatalog.Register("red", red);

        GameObject body = new GameObject("Body");
        body.SetActive(false);
        shell = body.AddComponent<UltimateMeshShell>();
        Set(shell, "sharedMaterials", new[] { new Material(lit) { name = "Skin" } });
        UltimateMeshShellGroup group = body.AddComponent<UltimateMeshShellGroup>();
        Set(group, "ultimateMeshShells", new[] { shell });
        Set(group, "ultimateMeshShellAndMaterialSlotMaps", new[] { new UltimateMeshShellGroup.UltimateMeshShellAndMaterialSlotMap
            { ultimateMeshShell = shell, materialSlotMaps = new[] { new RendererGroup.MaterialSlotMap { name = "Skin", slots = new[] { 0 } } } } });
        AttachmentReceiver receiver = body.AddComponent<AttachmentReceiver>();
        receiver.compatibilityID = "Body";
        body.SetActive(true);
        return receiver;
    }

    static void PointAtRed(RendererGroupMaterialReferencesSet skin)
    {
        skin.attachmentConfigs = new[] { new Attachment.AttachmentConfig { compatibilityID = "Body" } };
        skin.overlayMaterials = new[] { new RendererGroupMaterialReferencesSet.OverlayMaterialWithReference
            { mapToNames = new[] { "Skin" }, materialReference = new AssetReferenceMaterial("red") } };
    }

    [Fact]
    public void AMaterialReferencesSetAppliesItsMaterialAndRestoresTheOriginal()
    {
        NewApp();
        AttachmentReceiver receiver = ABodyAndRedInTheCatalog(out UltimateMeshShell shell);

        GameObject skinObject = new GameObject("Red Skin");
        skinObject.SetActive(false);
        RendererGroupMaterialReferencesSet skin = skinObject.AddComponent<RendererGroupMaterialReferencesSet>();
        PointAtRed(skin);
        skinObject.SetActive(true);
        skin.Attach(receiver);
        EngineLoop.Run(3);
        Assert.Equal(new Color(1f, 0f, 0f, 1f), shell.Materials[0].GetColor("_BaseColor"));
        Assert.True(skin.IsAttached);

        skin.Detach();
        Assert.Equal("Skin", shell.Materials[0].name);
        Assert.Equal(new Color(1f, 1f, 1f, 1f), shell.Materials[0].GetColor("_BaseColor"));
    }

    [Fact]
    public void FigureLodSwitchesTheDetailLevel()
    {
        NewApp();
        GameObject figure = new GameObject("Figure");
        figure.SetActive(false);
        figure.transform.SetParent(Root.transform);
        UltimateSkinnedMeshRenderer far = new GameObject("Far").AddComponent<UltimateSkinnedMeshRenderer>();
        UltimateSkinnedMeshRenderer near = new GameObject("Near").AddComponent<UltimateSkinnedMeshRenderer>();
        FigureLODControl lod = figure.AddComponent<FigureLODControl>();
        lod.lodConfigurations = new[] { far, near }.Select(r => new FigureLODControl.FigureLODConfiguration
        {
            ultimateSkinnedMeshRendererConfigurations = new[] { new FigureLODControl.UltimateSkinnedMeshRendererConfiguration { ultimateSkinnedMeshRenderer = r } },
            ultimateMeshShells = new UltimateMeshShell[0],
            distanceFactor = 5f
        }).ToArray();
        FigureLODControlControllablesSet set = figure.AddComponent<FigureLODControlControllablesSet>();
        figure.SetActive(true);
        Assert.True(far.DoDraw);
        Assert.False(near.DoDraw || near.DoSkin);

        Get<ParamInt>(set, "lodLevel").Value = 1;
        Assert.True(near.DoDraw && near.DoSkin);
        Assert.False(far.DoDraw);

        Get<ParamBool>(set, "auto").Value = true;
        Camera.main.transform.position = new Vector3(0f, 0f, -10f);
        EngineLoop.Run(1);
        Assert.Equal(0, Get<ParamInt>(set, "lodLevel").Value);
        Assert.True(far.DoDraw);
    }

    [Fact]
    public void SelectorCycleForceAndSpinMoveTheirObjects()
    {
        NewApp();
        GameObject a = new GameObject("A", typeof(ControllablesSetContainer)), b = new GameObject("B", typeof(ControllablesSetContainer));
        GameObject selectorObject = new GameObject("Selector");
        selectorObject.SetActive(false);
        selectorObject.transform.SetParent(Root.transform);
        GameObjectSelector selector = selectorObject.AddComponent<GameObjectSelector>();
        selector.controlRotation = true;
        selector.choices = new[] { new GameObjectSelector.Selection { name = "First", gameObject = a }, new GameObjectSelector.Selection { name = "Second", gameObject = b } };
        GameObjectSelectorControllablesSet selectorSet = selectorObject.AddComponent<GameObjectSelectorControllablesSet>();
        selectorSet.gameObjectSelector = selector;
        selectorObject.SetActive(true);
        Assert.False(b.activeSelf);
        Get<Action>(selectorSet, "nextSelection").Trigger();
        Assert.Equal((false, true, false), (a.activeSelf, b.activeSelf, a.GetComponent<ControllablesSetContainer>().Enabled));
        Assert.Equal(("B", "Second"), (Get<ParamStringChooser>(selectorSet, "currentSelection").Value, Get<ParamString>(selectorSet, "currentSelectionDescription").Value));
        Get<ParamFloat>(selectorSet, "rotation").Value = 190f;
        Assert.Equal(-170f, selector.Rotation, 3);

        GameObject body = new GameObject("Body");
        body.SetActive(false);
        CycleForce cycle = body.AddComponent<CycleForce>();
        cycle.applyToRigidbody = body.AddComponent<Rigidbody>();
        body.AddComponent<Spin>().spinRate = 0.25f;
        body.SetActive(true);
        EngineLoop.Run(15);
        float pushing = cycle.CurrentFactor;
        EngineLoop.Run(30);
        Assert.True(pushing > 0f && cycle.CurrentFactor < 0f);
        Assert.Equal(67.5f, body.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void TheCycleForceChooserOffersThePropsMovableBodiesAndDrivesTheChosenOne()
    {
        NewApp();
        GameObject prop = new GameObject("Prop");
        prop.SetActive(false);
        prop.transform.SetParent(Root.transform);
        CycleForce cycle = prop.AddComponent<CycleForce>();
        foreach (string name in new[] { "Wheel", "Frame", "Stand" })
            new GameObject(name, typeof(Rigidbody)).transform.SetParent(prop.transform);
        prop.transform.Find("Stand").GetComponent<Rigidbody>().isKinematic = true;
        CycleForceControllablesSet set = prop.AddComponent<CycleForceControllablesSet>();
        set.cycleForce = cycle;
        prop.SetActive(true);

        ParamStringChooser chooser = Get<ParamStringChooser>(set, "rigidbody");
        chooser.ValueIndex = 2;
        Assert.Equal("Frame", chooser.Value);
        Assert.Same(prop.transform.Find("Frame").GetComponent<Rigidbody>(), cycle.applyToRigidbody);
        // None, Wheel, Frame: the kinematic stand is not offered.
        chooser.ValueIndex = 3;
        Assert.Equal("Frame", chooser.Value);
    }

    [Fact]
    public void ALampWhoseLightStartsDarkWritesZeroThenFollowsTheLight()
    {
        EngineLoop.Reset();
        Light light = new GameObject("Light").AddComponent<Light>();
        light.intensity = 0f;
        Shader lit = new Shader("Lit");
        lit.AddProperty("_EmissiveIntensity", ShaderPropertyType.Float, new Vector4(1f, 0f, 0f, 0f));
        GameObject lamp = new GameObject("Lamp");
        lamp.SetActive(false);
        MeshRenderer glass = lamp.AddComponent<MeshRenderer>();
        glass.sharedMaterials = new[] { new Material(lit) };
        LightToMaterialLink link = lamp.AddComponent<LightToMaterialLink>();
        link.lightData = light.gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
        link.linkProperties = new[] { new LightToMaterialLink.LinkProperty
            { name = "Glow", lightProperty = LightToMaterialLink.LightProperty.Intensity, materialProperty = "_EmissiveIntensity", multiplier = 2f } };
        lamp.SetActive(true);
        EngineLoop.Step();
        Assert.Equal(0f, glass.materials[0].GetFloat("_EmissiveIntensity"));

        light.intensity = 3f;
        EngineLoop.Step();
        Assert.Equal(6f, glass.materials[0].GetFloat("_EmissiveIntensity"));
    }

    [Fact]
    public void ToggleItemAndActionItemRowsShowTheirCaptionsAndAct()
    {
        AddonManagerControllablesSet manager = NewApp();
        manager.GlobalSelect();
        EngineLoop.Run(2);
        Transform list = GameObject.Find("Contents").GetComponent<ControllablesContentsUI>().scrollView.content;
        ParamToggleItemUI roomRow = list.GetComponentsInChildren<ParamToggleItemUI>().Single(r => r.Controllable.Id == "env");
        Assert.Equal(("Maker", "1", "Environment"), (roomRow.auxText1Text.text, roomRow.auxText2Text.text, roomRow.auxText3Text.text));
        ActionItemUI chairRow = list.GetComponentsInChildren<ActionItemUI>().Single(r => r.Controllable.Id == "Add obj");
        Assert.Equal("Object", chairRow.auxText3Text.text);

        roomRow.valueToggle.isOn = true;
        chairRow.triggerButton.OnPointerClick(new PointerEventData(EventSystem.current));
        EngineLoop.Run(3);
        Assert.Equal("env", manager.LoadedEnvironmentGUID);
        Assert.Equal("Chair", Assert.Single(Spawned).name);
        Assert.NotNull(roomRow.textureRawImage.texture);

        roomRow.globalSelectButton.OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.Equal("env", GameObject.Find("Selected Controllable").GetComponentInChildren<ParamToggleItemUI>().Controllable.Id);
    }

    [Fact]
    public void AnObjMeshIsExportedAndImportedBack()
    {
        NewDirectory();
        File.WriteAllText("in.obj", "o Box\nv 100 0 0\nv 0 100 0\nv 0 0 100\nv 100 100 100\nv 50 50 50\nvt 0.5 0.5\nvn 0 0 1\ng side\nf 1/1/1 2/1/1 3/1/1\nf 1/1/1 2/1/1 4/1/1 3/1/1\nf 1/1/1 2/1/1 5/1/1 4/1/1 3/1/1\n");
        ObjFormatTools tools = new GameObject("Obj").AddComponent<ObjFormatTools>();
        tools.inputObjFilePath = "in.obj";
        tools.outputObjFilePath = "out.obj";
        tools.ImportObjFile();
        Mesh mesh = tools.GetComponent<MeshFilter>().mesh;
        Assert.Equal(new Vector3(1f, 0f, 0f), mesh.vertices[0]);
        Assert.Equal((MeshTopology.Triangles, MeshTopology.Quads), (mesh.GetTopology(0), mesh.GetTopology(1)));
        // The pentagon is fanned from its first vertex.
        Assert.Equal(new[] { 0, 1, 2, 0, 1, 4, 0, 4, 3, 0, 3, 2 }, tools.obj.groups[0].triangles);
        ObjFormatTools.Obj first = tools.obj;

        tools.ExportObjFile();
        tools.inputObjFilePath = "out.obj";
        tools.ImportObjFile();
        Assert.Equal(first.vertices, tools.obj.vertices);
        Assert.Equal(first.groups[0].triangles, tools.obj.groups[0].triangles);
        Assert.Equal(first.groups[0].quads, tools.obj.groups[0].quads);
    }

    [Fact]
    public void TheDirectAddonManagerLoadsAnAssetBundleFileFromTheCatalog()
    {
        NewDirectory();
        Directory.CreateDirectory("Pack");
        File.WriteAllText("Pack/meta.json", @"{""assets"":[{""GUID"":""g1"",""assetName"":""Chair"",""assetPath"":""assets/chair.prefab""}]}");
        File.WriteAllText("Pack/pack.bundle", "");
        GameObject chair = new GameObject("Chair");
        StandInCatalog.Register(Path.Combine("Pack", "pack.bundle"), new Dictionary<string, Object> { { "assets/chair.prefab", chair } });
        Assert.True(DirectAddonManager.IsAddonFolderValid("Pack"));
        Assert.NotNull(DirectAddonManager.LoadAddon("Pack"));
        Assert.Same(chair, DirectAddonManager.LoadAsset("g1"));
        Assert.Same(chair, DirectAddonManager.LoadAsset("Pack", "Chair"));
        Assert.True(DirectAddonManager.UnloadAddon("Pack"));
        Assert.False(DirectAddonManager.CanLoadAsset("g1"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AMaterialLoadCutShortByHidingStartsAgainWhenShown(bool loadOnEnable)
    {
        NewApp();
        Material red = new Material(new Shader("Lit")) { name = "Red" };
        StandInCatalog.Register("red", red);
        GameObject lamp = new GameObject("Lamp");
        MeshRenderer glass = lamp.AddComponent<MeshRenderer>();
        glass.sharedMaterials = new[] { new Material(new Shader("Lit")) { name = "Plain" } };
        AttachmentReceiver receiver = lamp.AddComponent<AttachmentReceiver>();
        receiver.compatibilityID = "Lamp";
        GameObject paint = new GameObject("Red Paint");
        paint.SetActive(false);
        MeshRendererMaterialReferencesSet set = paint.AddComponent<MeshRendererMaterialReferencesSet>();
        set.loadOnEnable = loadOnEnable;
        set.attachmentConfigs = new[] { new Attachment.AttachmentConfig { compatibilityID = "Lamp" } };
        set.materialReferences = new[] { new AssetReferenceMaterial("red") };
        set.Attach(receiver);
        lamp.SetActive(false);
        lamp.SetActive(true);
        EngineLoop.Run(3);
        Assert.Same(red, glass.sharedMaterials[0]);
    }

    [Fact]
    public void TheSelectorsNextButtonStepsOnceAfterTheSelectorIsHiddenAndShown()
    {
        NewApp();
        GameObjectSelector selector = new GameObject("Selector").AddComponent<GameObjectSelector>();
        selector.gameObject.SetActive(false);
        selector.choices = new[] { "A", "B", "C" }.Select(n => new GameObjectSelector.Selection { name = n, gameObject = new GameObject(n) }).ToArray();
        selector.nextSelectionButton = new GameObject("Next").AddComponent<Button>();
        selector.gameObject.SetActive(true);
        selector.gameObject.SetActive(false);
        selector.gameObject.SetActive(true);
        selector.nextSelectionButton.OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.Equal("B", selector.CurrentSelection.name);
    }

    [Fact]
    public void AFigureWithTwoReceiversOfOneKindOffersItsAttachments()
    {
        AddonManagerControllablesSet manager = NewApp();
        GameObject doll = Prefab("Doll", typeof(Figure));
        foreach (string side in new[] { "Left", "Right" })
        {
            AttachmentReceiver receiver = new GameObject(side).AddComponent<AttachmentReceiver>();
            receiver.compatibilityID = "Head";
            receiver.transform.SetParent(doll.transform);
        }
        StandInCatalog.Register("fig", doll);
        manager.CreateAddonGameObjectAndAutoLoadAttachments("fig");
        EngineLoop.Run(3);
        Assert.Contains(Spawned[0].GetComponent<AttachmentsControllablesSet>().GetControllables(), c => c.Id == "hat");
    }

    [Fact]
    public void AnObjFileKeepsItsPointsUnderACommaDecimalCulture()
    {
        NewDirectory();
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = comma;
        try
        {
            File.WriteAllText("in.obj", "o Box\nv 150.5 0 0\nvt 0.5 0.5\nvn 0 0 1\ng side\nf 1/1/1 1/1/1 1/1/1\n");
            ObjFormatTools tools = new GameObject("Obj").AddComponent<ObjFormatTools>();
            tools.inputObjFilePath = "in.obj";
            tools.outputObjFilePath = "out.obj";
            tools.ImportObjFile();
            Assert.Equal(1.505f, tools.obj.vertices[0].x, 4);
            tools.ExportObjFile();
            Assert.Contains("vt 0.5 0.5", File.ReadAllLines("out.obj"));
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void AnAddonFolderLoadedAsyncWithoutABundleFindsNothing()
    {
        NewDirectory();
        Directory.CreateDirectory("Bare");
        File.WriteAllText("Bare/meta.json", @"{""assets"":[{""GUID"":""bare1"",""assetName"":""Stool"",""assetPath"":""assets/stool.prefab""}]}");
        System.Collections.IEnumerator load = DirectAddonManager.LoadAddonAsync("Bare");
        while (load.MoveNext()) { }
        Assert.False(DirectAddonManager.CanLoadAsset("bare1"));
        Assert.Null(DirectAddonManager.LoadAsset("Bare", "Stool"));
    }

    [Fact]
    public void AMaterialLoadCutShortByDeactivationStartsAgainOnReactivation()
    {
        NewApp();
        AttachmentReceiver receiver = ABodyAndRedInTheCatalog(out UltimateMeshShell shell);
        RendererGroupMaterialReferencesSet skin = new GameObject("Red Skin").AddComponent<RendererGroupMaterialReferencesSet>();
        PointAtRed(skin);
        skin.Attach(receiver);

        skin.gameObject.SetActive(false);
        skin.gameObject.SetActive(true);
        EngineLoop.Run(3);
        Assert.Equal(new Color(1f, 0f, 0f, 1f), shell.Materials[0].GetColor("_BaseColor"));
        Assert.True(skin.IsAttached);
    }

    [Fact]
    public void ASceneLoaderStaysBusyWhileLoadingAndUnloadsWhenItsObjectIsDeactivated()
    {
        NewApp();
        SceneLoaderFromGUID loader = new GameObject("Loader").AddComponent<SceneLoaderFromGUID>();
        loader.unloadOnDisable = true;
        bool busyWhenLoaded = false;
        loader.onSceneLoaded.AddListener(l => busyWhenLoaded = l.IsLoadingOrUnloading());
        loader.LoadScene("env");
        EngineLoop.Run(3);
        Assert.True(busyWhenLoaded);
        Assert.False(loader.IsLoadingOrUnloading());
        GameObject room = Assert.Single(loader.RootGameObjects);

        loader.gameObject.SetActive(false);
        EngineLoop.Step();
        Assert.True(room == null);

        // Disabled and enabled again, a loader that loads on enable loads its scene again.
        loader.loadOnEnable = true;
        loader.gameObject.SetActive(true);
        EngineLoop.Run(3);
        loader.enabled = false;
        EngineLoop.Run(3);
        Assert.Null(loader.RootGameObjects);
        loader.enabled = true;
        EngineLoop.Run(3);
        Assert.Equal("Room", Assert.Single(loader.RootGameObjects).name);
    }
}
