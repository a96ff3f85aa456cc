// Stand-in for the Unity host: the frame loop that calls the scripts as Unity does, and the static
// Time, Application, Input, Screen, Debug and Gizmos that the scripts under src/ read. Unity itself is
// not rebuilt; EngineLoop is the host's side only (no script calls it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the stand-in: runs frames (Start, Update, coroutines, LateUpdate,
    /// OnAnimatorIK, end-of-frame work, pending Destroys), the editor's scene-view gizmo pass, and
    /// sets the input and the screen.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static bool s_EditMode;

        /// <summary>Engine parts advanced after Update and the coroutines (tweens, animators); given the scaled deltaTime.</summary>
        internal static event Action<float> Updating;
        /// <summary>Engine work at the end of the frame, after LateUpdate (the canvas rebuild).</summary>
        internal static event Action EndOfFrame;
        /// <summary>Static engine state to clear when the host starts a new scene.</summary>
        internal static event Action Resetting;

        /// <summary>Everything logged through Debug, in order.</summary>
        public static readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();

        /// <summary>Runs one frame of the given length in play mode.</summary>
        public static void RunFrame(float deltaTime)
        {
            s_EditMode = false;
            Step(deltaTime);
        }

        public static void RunFrames(int count, float deltaTime)
        {
            for (int i = 0; i < count; i++) RunFrame(deltaTime);
        }

        /// <summary>
        /// Runs one frame in edit mode: only behaviours marked ExecuteInEditMode get their calls. The
        /// editor's own call (a context-menu item, say), if given, runs first in that frame.
        /// </summary>
        public static void RunEditModeFrame(float deltaTime, Action editorCall = null)
        {
            s_EditMode = true;
            try { editorCall?.Invoke(); Step(deltaTime); } finally { s_EditMode = false; }
        }

        /// <summary>The editor's scene-view pass: OnDrawGizmos on every behaviour, OnDrawGizmosSelected on the selected object.</summary>
        public static void DrawGizmos(GameObject selected = null)
        {
            Gizmos.Clear();
            foreach (var b in ActiveBehaviours())
            {
                Gizmos.color = Color.white;
                Send(b, "OnDrawGizmos");
                if (selected != null && b.gameObject == selected)
                {
                    Gizmos.color = Color.white;
                    Send(b, "OnDrawGizmosSelected");
                }
            }
        }

        public static Vector3 MousePosition { set { Input.s_MousePosition = value; } }
        /// <summary>The button reads as down during the next frame.</summary>
        public static void PressMouseButton(int button) { Input.s_PendingDown.Add(button); }
        /// <summary>The button reads as up during the next frame.</summary>
        public static void ReleaseMouseButton(int button) { Input.s_PendingUp.Add(button); }
        public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }

        /// <summary>Empties the scene and puts time, input, screen, logs and engine statics back to their start.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToList()) go.m_Destroyed = true;
            s_Objects.Clear();
            s_PendingDestroys.Clear();
            Logs.Clear();
            Time.Reset();
            Input.Reset();
            SetScreenSize(1920, 1080);
            Gizmos.Clear();
            s_EditMode = false;
            Resetting?.Invoke();
        }

        internal static bool IsPlaying { get { return !s_EditMode; } }

        static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            foreach (var b in ActiveBehaviours())
                if (!b.m_Started && b.isActiveAndEnabled)
                {
                    b.m_Started = true;
                    if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            foreach (var b in ActiveBehaviours()) if (b.isActiveAndEnabled) Send(b, "Update");
            foreach (var b in ActiveBehaviours()) ResumeCoroutines(b);
            if (!s_EditMode) Updating?.Invoke(Time.deltaTime);
            foreach (var b in ActiveBehaviours()) if (b.isActiveAndEnabled) Send(b, "LateUpdate");
            if (!s_EditMode)
                foreach (var b in ActiveBehaviours())
                    if (b.isActiveAndEnabled && b.GetComponent<Animator>() != null) Send(b, "OnAnimatorIK", 0);
            EndOfFrame?.Invoke();
            List<KeyValuePair<Object, float>> due;
            while ((due = s_PendingDestroys.Where(p => p.Value <= Time.time).ToList()).Count > 0)
                foreach (var p in due)
                {
                    s_PendingDestroys.Remove(p);
                    Object.DestroyImmediate(p.Key);
                }
            Input.EndFrame();
        }

        static void ResumeCoroutines(MonoBehaviour b)
        {
            foreach (var co in b.m_Coroutines.ToList())
            {
                if (co.Done || !b.gameObject.activeInHierarchy) continue;
                if (!co.Routine.MoveNext()) { co.Done = true; b.m_Coroutines.Remove(co); }
            }
        }

        /// <summary>The scripts of the scene, in hierarchy order; in edit mode only those marked ExecuteInEditMode.</summary>
        static List<MonoBehaviour> ActiveBehaviours()
        {
            var result = new List<MonoBehaviour>();
            foreach (var go in s_Objects.ToList())
                if (go.transform.parent == null) Collect(go, result);
            return result;
        }

        static void Collect(GameObject go, List<MonoBehaviour> result)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
                if (c is MonoBehaviour b && b.enabled && (!s_EditMode || b.GetType().IsDefined(typeof(ExecuteInEditMode), true)))
                    result.Add(b);
            foreach (Transform child in go.transform) Collect(child.gameObject, result);
        }

        internal static IEnumerable<GameObject> AllGameObjects() { return s_Objects.Where(g => !g.m_Destroyed).ToList(); }

        /// <summary>Calls a message method (public or not, declared anywhere in the class chain) if the script has it.</summary>
        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            var type = b.GetType();
            if (!s_Messages.TryGetValue(type, out var table)) s_Messages[type] = table = new Dictionary<string, MethodInfo>();
            if (!table.TryGetValue(message, out var method))
            {
                for (var t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                table[message] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(b, args); }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void Register(GameObject go) { s_Objects.Add(go); }
        internal static void RegisterQuiet(GameObject go) { s_Objects.Add(go); }
        internal static void Unregister(GameObject go) { s_Objects.Remove(go); }

        internal static void QueueDestroy(Object obj, float when)
        {
            if (s_PendingDestroys.All(p => !ReferenceEquals(p.Key, obj)))
                s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.m_Destroyed) Send(b, "OnEnable");
        }

        internal static void ComponentDestroyed(Component c)
        {
            if (c is MonoBehaviour b && b.m_Awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                b.m_Coroutines.Clear();
                Send(b, "OnDestroy");
            }
            s_PendingDestroys.RemoveAll(p => ReferenceEquals(p.Key, c));
        }

        internal static void ClonedAndRegistered(GameObject root)
        {
            if (root.activeInHierarchy) ActiveChanged(root, true);
        }

        internal static void EnabledChanged(Behaviour c, bool value)
        {
            if (!(c is MonoBehaviour b)) return;
            if (value) Wake(b);
            else if (b.m_Awoken) Send(b, "OnDisable");
        }

        /// <summary>Called when a GameObject's active-in-hierarchy state flips, for it and the children it carries along.</summary>
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToList())
                if (c is MonoBehaviour b)
                {
                    if (nowActive) Wake(b);
                    else if (b.m_Awoken)
                    {
                        b.m_Coroutines.Clear();
                        if (b.enabled) Send(b, "OnDisable");
                    }
                }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void ParentChanged(Transform t, Transform oldParent, Transform newParent, bool wasActive)
        {
            if (t.m_Destroyed) { ChildrenChanged(oldParent); return; }
            ChildrenChanged(oldParent);
            ChildrenChanged(newParent);
            if (wasActive != t.gameObject.activeInHierarchy) ActiveChanged(t.gameObject, !wasActive);
            Broadcast(t.gameObject, "OnTransformParentChanged", true);
            var oldCanvas = oldParent == null ? null : oldParent.GetComponentInParent<Canvas>();
            var newCanvas = newParent == null ? null : newParent.GetComponentInParent<Canvas>();
            if (!ReferenceEquals(oldCanvas, newCanvas)) Broadcast(t.gameObject, "OnCanvasHierarchyChanged", true);
        }

        /// <summary>Sends a message to the active scripts on an object and, when asked, on everything below it.</summary>
        internal static void Broadcast(GameObject go, string message, bool children)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToList())
                if (c is MonoBehaviour b && b.isActiveAndEnabled) Send(b, message);
            if (children)
                foreach (Transform child in go.transform) Broadcast(child.gameObject, message, true);
        }

        static void ChildrenChanged(Transform p)
        {
            if (p == null || !p.gameObject.activeInHierarchy) return;
            foreach (var c in p.gameObject.m_Components.ToList())
                if (c is MonoBehaviour b && b.isActiveAndEnabled) Send(b, "OnTransformChildrenChanged");
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Moves only by the frame lengths the host passes in, unscaled, so it stands still between
        /// frames; Unity's reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            // No maximumDeltaTime cap: a long frame passes its full length, scaled, where Unity
            // clamps deltaTime to Time.maximumDeltaTime (a third of a second by default).
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0;
            timeScale = 1f;
        }
    }

    public static class Application
    {
        public static bool isPlaying { get { return EngineLoop.IsPlaying; } }
        /// <summary>
        /// Always false here, even during the frames run by RunEditModeFrame; in Unity it is true
        /// whenever the code runs inside the editor, in play mode or not.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static string persistentDataPath
        {
            get
            {
                // The same fixed folder under the system's temp path for every project run on this
                // host, created when it is read; Unity's path depends on the platform and the
                // project's company and product names.
                var path = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class Input
    {
        internal static Vector3 s_MousePosition;
        internal static readonly HashSet<int> s_PendingDown = new HashSet<int>(), s_PendingUp = new HashSet<int>();
        static readonly HashSet<int> s_Down = new HashSet<int>(), s_Up = new HashSet<int>();

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static bool GetMouseButtonDown(int button) { return s_Down.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return s_Up.Contains(button); }

        internal static void BeginFrame()
        {
            s_Down.UnionWith(s_PendingDown);
            s_Up.UnionWith(s_PendingUp);
            s_PendingDown.Clear();
            s_PendingUp.Clear();
        }

        internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); }

        internal static void Reset()
        {
            s_MousePosition = Vector3.zero;
            s_PendingDown.Clear(); s_PendingUp.Clear(); s_Down.Clear(); s_Up.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Holds whatever the host last set (1920 by 1080 at start and after Reset); Unity's
        /// reports the size of the actual window or display.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            EngineLoop.Logs.Add(new KeyValuePair<LogType, string>(type, text));
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
    }

    /// <summary>Records what the scene-view pass draws, for the host to read.</summary>
    public static class Gizmos
    {
        public struct Line { public Vector3 from, to; public Color color; }
        public struct WireCube { public Vector3 center, size; public Color color; }

        public static Color color { get; set; } = Color.white;
        public static readonly List<Line> Lines = new List<Line>();
        public static readonly List<WireCube> WireCubes = new List<WireCube>();

        public static void DrawLine(Vector3 from, Vector3 to) { Lines.Add(new Line { from = from, to = to, color = color }); }
        public static void DrawWireCube(Vector3 center, Vector3 size) { WireCubes.Add(new WireCube { center = center, size = size, color = color }); }

        internal static void Clear() { Lines.Clear(); WireCubes.Clear(); color = Color.white; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is dropped; Unity's HeaderAttribute keeps it in a public header field for
    /// the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// The bounds are dropped; Unity's RangeAttribute keeps them in public min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Internal here, so scripts cannot read them; Unity's RequireComponent exposes these three
        /// fields as public.
        /// </summary>
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// The old name is dropped; Unity's attribute keeps it as oldName, which its serializer reads
    /// to load data saved under that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
