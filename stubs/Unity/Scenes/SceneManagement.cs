// Stand-in for the engine's scene management, not the engine: a loaded scene is a list of the
// GameObjects that belong to it; nothing is read from disk.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// What the catalog holds for a scene key: a builder that creates the scene's root GameObjects
    /// (with their children and components) and returns the roots.
    /// </summary>
    public partial class StandInScene
    {
        public readonly Func<GameObject[]> build;
        public StandInScene(Func<GameObject[]> build) { this.build = build; }
    }

    /// <summary>A loaded scene: the objects that belong to it. The default value is an invalid scene.</summary>
    public partial struct Scene
    {
        internal List<GameObject> objects;

        /// <summary>The scene's objects that are alive and have no parent.</summary>
        public GameObject[] GetRootGameObjects()
        {
            if (objects == null) throw new ArgumentException("The scene is invalid.");
            return objects.FindAll(g => g != null && g.transform.parent == null).ToArray();
        }
    }

    public static partial class SceneManager
    {
        internal static readonly List<Scene> loadedScenes = new List<Scene>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => EngineLoop.Resetting += loadedScenes.Clear;

        /// <summary>Builds a scene from its stand-in and adds it to the loaded scenes.</summary>
        internal static Scene Load(StandInScene standInScene)
        {
            Scene scene = new Scene { objects = new List<GameObject>() };
            loadedScenes.Add(scene);
            foreach (GameObject root in standInScene.build())
                MoveGameObjectToScene(root, scene);
            return scene;
        }

        /// <summary>Destroys the scene's root objects and removes it from the loaded scenes.</summary>
        internal static void Unload(Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
                Object.Destroy(root);
            scene.objects.Clear();
            loadedScenes.Remove(scene);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (scene.objects == null) throw new ArgumentException("The scene is invalid.");
            foreach (Scene s in loadedScenes) s.objects.Remove(go);
            scene.objects.Add(go);
        }
    }
}
