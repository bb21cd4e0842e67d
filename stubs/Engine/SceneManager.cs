// Stand-in for UnityEngine.SceneManagement: scenes are built by the game's own scene builder.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        readonly int index;

        internal Scene(string name, int buildIndex)
        {
            sceneName = name;
            index = buildIndex;
        }

        public string name { get { return sceneName ?? ""; } }

        public int buildIndex { get { return sceneName == null ? -1 : index; } }
    }

    public static class SceneManager
    {
        static string[] buildOrder = new string[0];
        static Action<string> builder;
        static Scene activeScene;
        static int pendingIndex = -1;
        static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();

        // Not Unity's: the game's start names its scenes in build order and builds each on load.
        public static void SetSceneBuilder(string[] buildOrder, Action<string> build)
        {
            SceneManager.buildOrder = buildOrder ?? new string[0];
            builder = build;
        }

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        // The load happens at the start of the next frame.
        public static void LoadScene(string sceneName)
        {
            int index = Array.IndexOf(buildOrder, sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingIndex = index;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildOrder.Length)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded: it is not in the build settings.");
                return;
            }
            pendingIndex = sceneBuildIndex;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation operation = new AsyncOperation();
            LoadScene(sceneBuildIndex);
            if (pendingIndex == sceneBuildIndex)
            {
                pendingOperations.Add(operation);
            }
            return operation;
        }

        internal static void ResetState()
        {
            activeScene = default(Scene);
            pendingIndex = -1;
            pendingOperations.Clear();
        }

        // Unloads every object but the DontDestroyOnLoad ones, then runs the builder.
        internal static void RunPendingLoad()
        {
            if (pendingIndex < 0)
            {
                return;
            }
            int index = pendingIndex;
            pendingIndex = -1;
            AsyncOperation[] operations = pendingOperations.ToArray();
            pendingOperations.Clear();
            foreach (GameObject root in EngineLoop.SceneRoots())
            {
                if (!root.dontDestroyOnLoad && !root.isDestroyed)
                {
                    EngineLoop.DestroyNow(root);
                }
            }
            activeScene = new Scene(buildOrder[index], index);
            Simulation.BeginBuild();
            try
            {
                // Without a builder the new scene stays empty and no error is logged, where Unity
                // loads the scene's saved contents.
                builder?.Invoke(buildOrder[index]);
            }
            catch (Exception e)
            {
                Simulation.ReportException(e);
            }
            finally
            {
                Simulation.EndBuild();
            }
            foreach (AsyncOperation operation in operations)
            {
                operation.done = true;
            }
        }
    }
}
