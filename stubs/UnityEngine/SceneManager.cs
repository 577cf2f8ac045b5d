// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are builders registered by name (the start registers them).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        static Dictionary<string, Action> s_builders = new Dictionary<string, Action>();

        public static string ActiveSceneName { get; internal set; } = "";

        public static void RegisterScene(string name, Action build)
        {
            s_builders[name] = build;
        }

        // Outside a frame the load happens at once; from game code (inside a frame) at the end of the frame, as in Unity.
        public static void LoadScene(string sceneName)
        {
            if (!Known(sceneName))
                return;
            if (PlayerLoop.InFrame)
                PlayerLoop.RequestSceneLoad(sceneName);
            else
                Load(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Known(sceneName))
                return null;
            AsyncOperation op = new AsyncOperation();
            op.m_sceneName = sceneName;
            PlayerLoop.AddAsync(op);
            return op;
        }

        static bool Known(string sceneName)
        {
            if (sceneName != null && s_builders.ContainsKey(sceneName))
                return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        // Destroys the scene's objects (not DontDestroyOnLoad ones) and runs the scene's builder.
        internal static void Load(string sceneName)
        {
            PlayerLoop.UnloadScene();
            ActiveSceneName = sceneName;
            try
            {
                Builder.Run(s_builders[sceneName]);
            }
            finally
            {
                PlayerLoop.FinishSceneOps();
            }
        }
    }
}
