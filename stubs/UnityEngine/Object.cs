// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour), written for the scripts under src/. Unity is the host and is not rebuilt: this
// keeps a plain scene of GameObjects that EngineLoop runs frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A small engine object model that the frame loop in EngineLoop drives: each Object takes an
    /// id from a static counter, and == treats a destroyed object as null. A GameObject registers
    /// with EngineLoop when it is built, keeps its components in a list, and reports activation
    /// changes, added components and destroyed components to EngineLoop. Destroy queues the object
    /// for the loop, while DestroyImmediate tears down a hierarchy children first. Instantiate
    /// copies a whole hierarchy: engine components copy all their fields, and scripts copy only
    /// public or SerializeField ones. References that point inside the copy are then repointed to
    /// the copied objects. A started coroutine runs to its first yield, and the loop resumes it
    /// after that.
    /// </summary>
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;
        static int s_NextId;
        readonly int m_Id = ++s_NextId;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_Id; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_Destroyed); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        /// <summary>Takes effect at the end of the frame (or after t seconds), as in Unity; refused in edit mode.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Application.isPlaying)
            {
                Debug.LogError("Destroy may not be called from edit mode! Use DestroyImmediate instead.");
                return;
            }
            if (IsNull(obj) || RefusedTransform(obj)) return;
            EngineLoop.QueueDestroy(obj, Time.time + t);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, and any live object is destroyed at once;
        /// Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj) || RefusedTransform(obj)) return;
            obj.DestroyNow();
        }

        /// <summary>A Transform goes only with its GameObject: Unity logs an error and destroys nothing.</summary>
        static bool RefusedTransform(Object obj)
        {
            if (!(obj is Transform)) return false;
            Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
            return true;
        }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        /// <summary>A copy of this object; GameObjects and Components clone their whole hierarchy.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            SetFreshId(copy);
            return copy;
        }

        static readonly FieldInfo s_IdField = typeof(Object).GetField("m_Id", BindingFlags.Instance | BindingFlags.NonPublic);
        internal static void SetFreshId(Object o) { s_IdField.SetValue(o, ++s_NextId); }

        /// <summary>
        /// A null original gives a NullReferenceException in this stub, unlike Unity, which throws
        /// an ArgumentException.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = (T)original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Only components are searched, so FindObjectsOfType&lt;GameObject&gt;() gives an empty
        /// array in this stub, unlike Unity, which returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_Components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.Attach(this);
            m_Components.Add(m_Transform);
            EngineLoop.Register(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        GameObject(bool bare) { }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// The setter takes any string in this stub, unlike Unity, which throws when the tag is not
        /// defined.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) EngineLoop.ActiveChanged(this, !before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    var rect = new RectTransform();
                    rect.Attach(this);
                    m_Transform.MoveTo(rect);
                    m_Components[m_Components.IndexOf(m_Transform)] = rect;
                    m_Transform = rect;
                }
                return m_Transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            m_Components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return m_Components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(m_Components.OfType<T>()); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(this, includeInactive, results);
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.m_Components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, result);
        }

        /// <summary>
        /// Ancestors are searched whether or not they are active, unlike Unity, whose
        /// GetComponentInParent() with no argument returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            DestroyTree();
            transform.SetParent(null, false);
        }

        void DestroyTree()
        {
            foreach (Transform child in transform.Children().ToList()) child.gameObject.DestroyTree();
            foreach (var c in m_Components.ToList()) c.DestroyNow();
            m_Destroyed = true;
            EngineLoop.Unregister(this);
        }

        internal void RemoveComponent(Component c) { m_Components.Remove(c); }

        internal override Object CloneObject()
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneHierarchy(this, null, map);
            copy.name = name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component) ((Component)pair.Value).RemapReferences(map);
            EngineLoop.ClonedAndRegistered(copy);
            return copy;
        }

        static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(true);
            copy.name = source.name;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.m_Tag = source.m_Tag;
            copy.layer = source.layer;
            map[source] = copy;
            foreach (var c in source.m_Components)
            {
                var cc = c.CloneComponent();
                cc.Attach(copy);
                copy.m_Components.Add(cc);
                map[c] = cc;
                if (c == source.m_Transform) copy.m_Transform = (Transform)cc;
            }
            copy.m_Transform.ResetHierarchy(parent);
            EngineLoop.RegisterQuiet(copy);
            foreach (Transform child in source.transform) CloneHierarchy(child.gameObject, copy.m_Transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        GameObject m_GameObject;

        internal void Attach(GameObject go) { m_GameObject = go; }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        internal override Object CloneObject()
        {
            var go = (GameObject)gameObject.CloneObject();
            return go.m_Components[gameObject.m_Components.IndexOf(this)];
        }

        /// <summary>
        /// A copy as Unity's serialization makes it: the engine's own components copy all their
        /// state; a script gets a fresh instance (field initializers) with its public and
        /// [SerializeField] fields copied.
        /// </summary>
        internal virtual Component CloneComponent()
        {
            var type = GetType();
            var copy = (Component)Activator.CreateInstance(type, true);
            foreach (var f in CopiedFields(type, false)) f.SetValue(copy, f.GetValue(this));
            return copy;
        }

        static IEnumerable<FieldInfo> CopiedFields(Type type, bool scriptsOnly)
        {
            for (var t = type; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Component).Assembly;
                if (engine && (scriptsOnly || t == typeof(MonoBehaviour))) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (f.Attributes & FieldAttributes.NotSerialized) == 0)))
                        yield return f;
            }
            if (typeof(Behaviour).IsAssignableFrom(type) && !scriptsOnly)
                yield return typeof(Behaviour).GetField("m_Enabled", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>References to objects inside the cloned hierarchy point at their copies.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            var type = GetType();
            foreach (var f in CopiedFields(type, true))
            {
                var value = f.GetValue(this);
                if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(this, mapped);
                else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                    f.SetValue(this, copy);
                }
                else if (value is IList list && value.GetType().IsGenericType
                         && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
                    f.SetValue(this, copy);
                }
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            EngineLoop.ComponentDestroyed(this);
            gameObject.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject.activeInHierarchy) EngineLoop.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy && !m_Destroyed; } }
    }

    public sealed class Coroutine
    {
        internal readonly IEnumerator Routine;
        internal readonly MonoBehaviour Owner;
        internal bool Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { Owner = owner; Routine = routine; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal bool m_Awoken, m_Started;

        /// <summary>Runs the routine up to its first yield now; the frame loop resumes it each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The GameObject's state is not checked: Unity logs an error and returns null when a
            // coroutine is started on an inactive GameObject, while this stub runs it anyway.
            var co = new Coroutine(this, routine);
            if (routine.MoveNext()) m_Coroutines.Add(co); else co.Done = true;
            return co;
        }
    }
}
