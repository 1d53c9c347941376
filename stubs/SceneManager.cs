// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are builders that the host
// registers by name; a load takes effect at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>Host side: what loading the scene of that name builds.</summary>
        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        public static void LoadScene(string sceneName) => Host.pendingScene = sceneName;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        internal static string activeScene = "";

        internal static void Build(string sceneName)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' is not registered.");
                return;
            }
            activeScene = sceneName;
            build();
        }
    }
}
