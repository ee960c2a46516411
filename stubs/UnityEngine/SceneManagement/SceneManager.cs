// Stand-in for the Unity engine's UnityEngine.SceneManagement: a scene load hands over to what the program's start registered for that scene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene
    {
        internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }

        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        static readonly List<(int buildIndex, string name, Action load)> s_Scenes = new List<(int, string, Action)>();
        static Scene s_Active = new Scene(-1, "");

        // Not Unity's: the start tells what loading the scene of a build index and name does.
        public static void Register(int buildIndex, string name, Action load)
        {
            s_Scenes.RemoveAll(s => s.buildIndex == buildIndex);
            s_Scenes.Add((buildIndex, name, load));
        }

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex) => Load(s_Scenes.FindIndex(s => s.buildIndex == sceneBuildIndex), sceneBuildIndex.ToString());

        public static void LoadScene(string sceneName) => Load(s_Scenes.FindIndex(s => s.name == sceneName), sceneName);

        // As in Unity, the load happens at the next frame (with no frame loop running, at once) and first destroys
        // the root objects not kept by DontDestroyOnLoad.
        static void Load(int index, string scene)
        {
            if (index < 0) {
                Debug.LogError($"Scene '{scene}' couldn't be loaded: no scene of that name or build index was registered.");
                return;
            }
            var (buildIndex, name, load) = s_Scenes[index];
            Action run = () => {
                foreach (Transform root in Transform.s_Roots.ToArray()) {
                    if (!root.gameObject.m_DontDestroyOnLoad) Object.DestroyImmediate(root.gameObject);
                }
                s_Active = new Scene(buildIndex, name);
                load();
            };
            if (EngineLoop.IsRunning) EngineLoop.Post(run);
            else run();
        }
    }
}
