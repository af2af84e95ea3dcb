// Stand-in for the engine's player loop: frames, the messages sent to behaviours (found by name on
// the most derived type), coroutines, scene loading with the scene table a host registers, and the
// end-of-frame destruction. EngineHost is the surface a host (the start, a test) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>What a host does in the engine's place: register scenes, load the first one, run frames.</summary>
    public static class EngineHost
    {
        /// <summary>Errors and exceptions logged while running, for a host to check.</summary>
        public static List<string> Errors { get; } = new List<string>();

        public static bool HasQuit => Engine.HasQuit;

        /// <summary>The player the engine runs as (Application.platform): this machine's, unless a host picks another.</summary>
        public static RuntimePlatform Platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Host-only, for a shared test world: forgets a quit so that frames run again.</summary>
        public static void UndoQuit() => Engine.QuitRequested = Engine.HasQuit = false;

        public static void RegisterScene(string name, Action build) => Engine.Builders[name] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) => Resources.Prefabs[path] = build;

        /// <summary>Loads a scene at once (as the player does with its first scene) and makes it active if none is.</summary>
        public static Scene LoadScene(string name)
        {
            var scene = Engine.BuildScene(name);
            if (Engine.Active == null || Engine.Active.Name == "") Engine.Active = scene;
            return new Scene(scene);
        }

        public static void RunFrame(float deltaTime) => Engine.Frame(deltaTime);

        /// <summary>Runs frames of the given length until the condition holds or the time runs out; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = 0.05f)
        {
            for (float t = 0; t <= maxSeconds; t += deltaTime)
            {
                if (condition()) return true;
                Engine.Frame(deltaTime);
            }
            return condition();
        }

        public static void RunFor(float seconds, float deltaTime = 0.05f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Engine.Frame(deltaTime);
        }
    }

    internal class SceneData
    {
        public string Name;
        public bool Loaded;
        public List<GameObject> Objects = new List<GameObject>();
    }

    internal static class Engine
    {
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        public static readonly List<SceneData> Scenes = new List<SceneData>();
        public static SceneData Active;
        public static bool Building;
        static SceneData _BuildingScene;

        public static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly List<Behaviour> _PendingStart = new List<Behaviour>();
        static readonly List<Coroutine> _Coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> Operations = new List<AsyncOperation>();
        public static event Action BeforeUpdate = delegate { };
        public static event Action AfterUpdate = delegate { };
        public static bool QuitRequested, HasQuit;

        static readonly Dictionary<(Type, string), MethodInfo> _Messages = new Dictionary<(Type, string), MethodInfo>();

        public static bool IsEngineType(Type type) =>
            type.Namespace != null && (type.Namespace.StartsWith("UnityEngine") || type.Namespace.StartsWith("TMPro"));

        public static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // ---------------------------------------------------------------- objects and scenes

        public static SceneData SceneForNewObjects()
        {
            if (Building) return _BuildingScene;
            if (Active == null)
            {
                Active = new SceneData { Name = "", Loaded = true };
                Scenes.Add(Active);
            }
            return Active;
        }

        public static void Register(GameObject go)
        {
            var data = SceneForNewObjects();
            go._Scene = new Scene(data);
            data.Objects.Add(go);
        }

        /// <summary>
        /// Runs a builder with new objects going into the scene, then fills the references it left
        /// unset. Placeholders belong to that scene: their own references are filled too, and they
        /// wake with it.
        /// </summary>
        static void BuildInto(SceneData scene, Action build)
        {
            var previous = _BuildingScene;
            bool wasBuilding = Building;
            _BuildingScene = scene;
            Building = true;
            try { build(); FillReferences(scene); }
            finally { Building = wasBuilding; _BuildingScene = previous; }
        }

        /// <summary>Builds objects outside every scene, as an asset (a prefab) is.</summary>
        public static GameObject BuildDetached(Func<GameObject> build)
        {
            GameObject prefab = null;
            BuildInto(new SceneData { Name = "(prefab)" }, () => prefab = build());
            return prefab;
        }

        public static IEnumerable<GameObject> AllObjects() =>
            Scenes.Where(s => s.Loaded).SelectMany(s => s.Objects).Where(o => !o._Destroyed).ToList();

        public static SceneData BuildScene(string name)
        {
            var scene = new SceneData { Name = name };
            Scenes.Add(scene);
            BuildInto(scene, Builders[name]);
            scene.Loaded = true;
            var roots = scene.Objects.Where(o => o.transform.parent == null).ToList();
            foreach (var root in roots)
                if (root.activeInHierarchy) HierarchyActivated(root);
            return scene;
        }

        /// <summary>The engine's scene deserialisation: unset serialized references get blank placeholders.</summary>
        static void FillReferences(SceneData scene)
        {
            // Unity leaves an unassigned serialized object reference null when it loads a scene,
            // but here each such field gets a new blank object, component or asset named after the
            // field and parented under its owner.
            var done = new HashSet<Component>();
            bool again = true;
            while (again)
            {
                again = false;
                foreach (var go in scene.Objects.ToList())
                    foreach (var c in go._Components.ToList())
                    {
                        if (!done.Add(c) || IsEngineType(c.GetType())) continue;
                        again = true;
                        for (var type = c.GetType(); type != null && !IsEngineType(type); type = type.BaseType)
                            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                if (IsSerialized(f) && f.GetValue(c) == null) FillField(c, f);
                    }
            }
        }

        static void FillField(Component owner, FieldInfo f)
        {
            var type = f.FieldType;
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
                f.SetValue(owner, Array.CreateInstance(type.GetElementType(), 0));
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
                f.SetValue(owner, Placeholder(type, f.Name, owner.transform));
        }

        static Object Placeholder(Type type, string name, Transform parent)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = type == typeof(RectTransform) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
                go.transform.SetParentSilently(parent);
                if (type == typeof(GameObject)) return go;
                return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        public static void UnloadScene(SceneData scene)
        {
            foreach (var go in scene.Objects.Where(o => o.transform.parent == null).ToList()) DestroyNow(go);
            scene.Loaded = false;
            Scenes.Remove(scene);
            if (Active == scene) Active = Scenes.FirstOrDefault();
        }

        // ---------------------------------------------------------------- messages

        static MethodInfo FindMessage(Type type, string name)
        {
            if (_Messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            return _Messages[(type, name)] = found;
        }

        public static void Send(Behaviour b, string name)
        {
            if (!(b is MonoBehaviour mb)) return;
            var method = FindMessage(b.GetType(), name);
            if (method == null) return;
            try
            {
                var result = method.Invoke(b, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        public static void LogException(Exception e) => Debug.LogError(e.ToString());

        /// <summary>Runs each handler of a per-frame event; an exception is logged, as the engine does for a script's.</summary>
        static void Raise(Action frameEvent)
        {
            foreach (Action handler in frameEvent.GetInvocationList())
            {
                try { handler(); }
                catch (Exception e) { LogException(e); }
            }
        }

        public static void Awaken(Behaviour b)
        {
            if (b._Awoken) return;
            b._Awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b._Destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }

        public static void Enable(Behaviour b)
        {
            b._EnabledCalled = true;
            Send(b, "OnEnable");
            if (!b._Started && !_PendingStart.Contains(b)) _PendingStart.Add(b);
        }

        public static void Disable(Behaviour b)
        {
            b._EnabledCalled = false;
            Send(b, "OnDisable");
        }

        static IEnumerable<GameObject> ActiveTree(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform._Children.ToList())
                if (child.gameObject.activeSelf)
                    foreach (var go in ActiveTree(child.gameObject)) yield return go;
        }

        /// <summary>Sends the messages of a change in an object's activeInHierarchy, given what it was before.</summary>
        public static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive && !isActive) HierarchyDeactivated(go);
            else if (!wasActive && isActive) HierarchyActivated(go);
        }

        public static void HierarchyActivated(GameObject root)
        {
            if (Building) return;
            foreach (var go in ActiveTree(root).ToList())
                foreach (var b in go._Components.OfType<Behaviour>().ToList())
                {
                    if (!b._Awoken) Awaken(b);
                    else if (b.enabled && !b._EnabledCalled) Enable(b);
                }
        }

        public static void HierarchyDeactivated(GameObject root)
        {
            foreach (var go in ActiveTree(root).ToList())
                foreach (var b in go._Components.OfType<Behaviour>().ToList())
                {
                    if (b._EnabledCalled) Disable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, null);
                }
        }

        static void DestroyNow(Object obj)
        {
            if (obj._Destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._Children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go._Components.ToList()) DestroyNow(c);
                go._Destroyed = true;
                go.transform.SetParentSilently(null);
                go._Scene.Data?.Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b._EnabledCalled) Disable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, null);
                    if (b._Awoken) Send(b, "OnDestroy");
                }
                c._Destroyed = true;
                if (c is Transform) DestroyNow(c.gameObject);
            }
            else obj._Destroyed = true;
        }

        // ---------------------------------------------------------------- coroutines

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            _Coroutines.Add(co);
            co.Advance();
            return co;
        }

        /// <summary>Stops the owner's coroutines: all of them (match null), or the one started with that enumerator or Coroutine.</summary>
        public static void StopCoroutines(MonoBehaviour owner, object match)
        {
            foreach (var co in _Coroutines)
                if (co.Owner == (object)owner && (match == null || co == match || co.Root == match)) co.Done = true;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in _Coroutines.ToList())
                if (!co.Done && co.Ready(endOfFrame)) co.Advance();
            _Coroutines.RemoveAll(c => c.Done);
        }

        // ---------------------------------------------------------------- the frame

        public static void Frame(float deltaTime)
        {
            if (HasQuit) return;
            Time.deltaTime = deltaTime;
            Time.Now += deltaTime;
            Time.frameCount++;

            foreach (var op in Operations.ToList())
                if (op.Step()) Operations.Remove(op);

            Raise(BeforeUpdate);

            foreach (var b in _PendingStart.ToList())
            {
                if (b._Destroyed) { _PendingStart.Remove(b); continue; }
                if (!b.isActiveAndEnabled || b._Started) continue;
                _PendingStart.Remove(b);
                b._Started = true;
                Send(b, "Start");
            }

            // Only Update is sent here, whereas Unity also calls FixedUpdate on its fixed time
            // step and LateUpdate after every Update; neither of these messages is ever sent by
            // this frame.
            foreach (var go in AllObjects())
                foreach (var b in go._Components.OfType<MonoBehaviour>().ToList())
                    if (b._Started && b.isActiveAndEnabled && !b._Destroyed) Send(b, "Update");

            ResumeCoroutines(false);
            Raise(AfterUpdate);
            ResumeCoroutines(true);

            while (DestroyQueue.Count > 0)
            {
                var obj = DestroyQueue[0];
                DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }

            if (QuitRequested)
            {
                foreach (var go in AllObjects())
                    foreach (var b in go._Components.OfType<MonoBehaviour>().ToList())
                        Send(b, "OnApplicationQuit");
                // Unity follows OnApplicationQuit by disabling and destroying every object, which
                // sends OnDisable and OnDestroy; here later frames just return at once, so neither
                // message follows.
                HasQuit = true;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        readonly Stack<IEnumerator> _Stack = new Stack<IEnumerator>();
        internal bool Done;
        object _Waiting;
        double _WaitUntil;
        int _YieldFrame;
        bool _Advancing;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            _Stack.Push(routine);
        }

        /// <summary>Whether the wait is over; anything but the end of frame waits at least for the next frame.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (_Waiting is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= _YieldFrame) return false;
            switch (_Waiting)
            {
                case WaitForSeconds _: return Time.Now >= _WaitUntil - 1e-6;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                // A yielded WaitForFixedUpdate falls to this case and resumes after the next
                // frame's Update, whereas Unity resumes it after the next physics step.
                default: return true;
            }
        }

        internal void Advance()
        {
            if (_Advancing) return;
            _Advancing = true;
            try
            {
                while (!Done && _Stack.Count > 0)
                {
                    bool more;
                    try { more = _Stack.Peek().MoveNext(); }
                    catch (Exception e) { Engine.LogException(e); Done = true; break; }
                    if (Done) break;
                    if (!more)
                    {
                        _Stack.Pop();
                        continue;
                    }
                    var current = _Stack.Peek().Current;
                    if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                    {
                        _Stack.Push(nested);
                        continue;
                    }
                    _Waiting = current;
                    _YieldFrame = Time.frameCount;
                    if (current is WaitForSeconds w) _WaitUntil = Time.Now + w.Seconds;
                    return;
                }
                Done = true;
            }
            finally { _Advancing = false; }
        }
    }
}
