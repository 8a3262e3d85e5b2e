// Stand-in for the Unity engine's loop, scenes and events (Time, Application, Resources,
// UnityEngine.SceneManagement, UnityEngine.Events). Engine is the host's part: it runs the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>There is no browser here, so the address goes to the console.</summary>
        public static void OpenURL(string url) => Console.WriteLine("Opened " + url);
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, inactive ones and assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    /// <summary>The engine's loop, as the host drives it.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Each frame: time moves on, a pending sceneLoaded fires, every MonoBehaviour active in
        /// the hierarchy gets LateUpdate, and then the canvases are about to render.
        /// </summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Time.unscaledTime += FrameTime;
                SceneManager.FireSceneLoaded();
                foreach (MonoBehaviour mb in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
                    if (mb != null && mb.gameObject.activeInHierarchy) MonoBehaviour.Send(mb, "LateUpdate");
                Canvas.Render();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle, string name) { this.handle = handle; this.name = name; }
        public string name { get; }
        /// <summary>True for the active scene and the scene of objects kept across loads.</summary>
        public bool IsValid() => handle != 0 && (handle == SceneManager.active.handle || handle == SceneManager.kept.handle);
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene(1, "Init");
        internal static readonly Scene kept = new Scene(-1, "DontDestroyOnLoad");
        static bool loadPending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;

        /// <summary>
        /// The game's call: destroys the objects of the active scene and makes the named scene
        /// active; sceneLoaded fires at the start of the next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go.transform.parent == null && go.scene.handle == active.handle) Object.Destroy(go);
            active = new Scene(active.handle + 1, sceneName);
            loadPending = true;
        }

        internal static void FireSceneLoaded()
        {
            if (!loadPending) return;
            loadPending = false;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}
