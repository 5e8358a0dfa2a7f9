// Stand-in for the Unity engine: scenes from a build list given by the host, loaded at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;
        internal string sceneName;
        internal int index;

        public string name => sceneName;
        public int buildIndex => index;
        public string path => index >= 0 ? SceneUtility.GetScenePathByBuildIndex(index) : "";

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly List<string> BuildList = new List<string>();
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        internal static Scene DontDestroyScene = new Scene { handle = -1, sceneName = "DontDestroyOnLoad", index = -1 };
        static Scene active = new Scene { handle = 1, sceneName = "Untitled", index = -1 };
        static int nextHandle = 2;
        internal static int? Pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => BuildList.Count;
        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildList.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it is not in the build settings");
                return;
            }
            Pending = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            // Only an exact match with a name in the build list is found, whereas Unity also
            // accepts the scene's path.
            int i = BuildList.IndexOf(sceneName);
            if (i < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Pending = i;
        }

        internal static void SetActive(string name)
        {
            active = new Scene { handle = nextHandle++, sceneName = name, index = BuildList.IndexOf(name) };
        }

        /// <summary>Builds the scene now: the caller has already destroyed what the old scene held.</summary>
        internal static void LoadNow(int index)
        {
            SetActive(BuildList[index]);
            if (Builders.TryGetValue(BuildList[index], out Action build)) build();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= SceneManager.BuildList.Count) return "";
            // Every path is built as if the scene lay directly in Assets/Scenes, whereas Unity
            // returns the real path stored in the build settings.
            return "Assets/Scenes/" + SceneManager.BuildList[buildIndex] + ".unity";
        }
    }
}
