// Stand-in for the engine's runtime services: MonoBehaviour, scenes (SceneManager), AsyncOperation,
// Time, Application, Debug, Resources, PlayerPrefs (kept in the data folder) and Screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutines(this, routine); }
        public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
    }

    public class AsyncOperation : YieldInstruction
    {
        readonly Func<bool> _Work;
        bool _Activation = true;
        public bool isDone { get; private set; }
        public float progress { get; private set; }

        public bool allowSceneActivation
        {
            get => _Activation;
            set => _Activation = value;
        }

        internal AsyncOperation(Func<bool> work)
        {
            _Work = work;
            Engine.Operations.Add(this);
        }

        /// <summary>One frame of work: loading reaches 0.9 first, then activates when allowed.</summary>
        internal bool Step()
        {
            if (progress < 0.9f) { progress = 0.9f; return false; }
            if (!_Activation) return false;
            _Work();
            progress = 1f;
            isDone = true;
            return true;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset() { text = ""; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>Kept in double, as the engine keeps its clock, so long runs keep their precision.</summary>
        internal static double Now;
        public static float time => (float)Now;
        public static int frameCount { get; internal set; }

        /// <summary>The engine time the host's frames have covered (the start runs them in real time).</summary>
        public static float realtimeSinceStartup => time;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16,
        PS4 = 25, XboxOne = 27, WiiU = 30, tvOS = 31, Switch = 32
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Fixed values in this stub: it always reports a running player, whereas in Unity isEditor
        /// is true inside the editor.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;

        public static RuntimePlatform platform => EngineHost.Platform;

        /// <summary>Setting PARTY_DATA_PATH points it elsewhere; default: ~/.local/share/partygame.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = System.Environment.GetEnvironmentVariable("PARTY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".local", "share", "partygame");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static void Quit() => Engine.QuitRequested = true;

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(message);
            if (type == LogType.Error || type == LogType.Exception) EngineHost.Errors.Add(message);
            // The stack trace handed to listeners is always empty here, whereas Unity passes the
            // trace of the logging call.
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }
        /// <summary>
        /// A null message reaches the console as an empty line here, whereas Unity logs the text
        /// "Null".
        /// </summary>
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> _LoadedPrefabs = new Dictionary<string, GameObject>();

        /// <summary>Text assets are files under Resources/ beside the program; prefabs are the ones a host registers.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                foreach (var ext in new[] { ".json", ".txt" })
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    // Each call builds a new TextAsset here, whereas Unity hands back the same
                    // loaded asset on repeated loads of one path.
                    if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            }
            else if (typeof(T) == typeof(GameObject) && Prefabs.TryGetValue(path, out var build))
            {
                if (!_LoadedPrefabs.TryGetValue(path, out var prefab) || !prefab)
                {
                    prefab = _LoadedPrefabs[path] = Engine.BuildDetached(build);
                }
                return (T)(Object)prefab;
            }
            return null;
        }

        /// <summary>
        /// Frees nothing in this stub; the operation only completes over the following frames,
        /// whereas Unity unloads assets nothing refers to.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(() => true);
    }

    /// <summary>Kept between runs in PlayerPrefs.json in the data folder, read at first use.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> _Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, int> Values => _Values ??= File.Exists(FilePath)
            ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath))
            : new Dictionary<string, int>();

        public static int GetInt(string key) => Values.TryGetValue(key, out int i) ? i : 0;

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // The file is rewritten on every SetInt here, whereas Unity keeps changes in memory
            // until PlayerPrefs.Save or quitting.
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(_Values));
        }
    }

    public static class Screen
    {
        const string FullscreenKey = "Screenmanager Is Fullscreen mode";

        /// <summary>Kept under the engine's own player-preference key, as the engine does.</summary>
        public static bool fullScreen
        {
            get => PlayerPrefs.GetInt(FullscreenKey) == 1;
            // Only the stored preference changes in this stub and the getter reads it back,
            // whereas in Unity setting fullScreen switches the window mode.
            set => PlayerPrefs.SetInt(FullscreenKey, value ? 1 : 0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal SceneData Data;
        internal Scene(SceneData data) { Data = data; }
        public string name => Data?.Name;
        public bool isLoaded => Data != null && Data.Loaded;
        public bool IsValid() => Data != null;
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.Scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(Engine.Scenes[index]);
        public static Scene GetActiveScene() => new Scene(Engine.Active);
        public static Scene GetSceneByName(string name) => new Scene(Engine.Scenes.FirstOrDefault(s => s.Name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            Engine.Active = scene.Data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return new AsyncOperation(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var s in Engine.Scenes.ToList()) Engine.UnloadScene(s);
                var scene = Engine.BuildScene(sceneName);
                if (mode == LoadSceneMode.Single || Engine.Active == null) Engine.Active = scene;
                return true;
            });
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = Engine.Scenes.FirstOrDefault(s => s.Name == sceneName && s.Loaded);
            if (scene == null) throw new ArgumentException("Scene to unload is invalid");
            return new AsyncOperation(() => { Engine.UnloadScene(scene); return true; });
        }
    }
}
