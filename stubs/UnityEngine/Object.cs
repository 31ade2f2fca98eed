// Stands in for Unity's object model: Object, GameObject, Component, Transform, MonoBehaviour,
// ScriptableObject and the frame loop. No rendering: objects hold their data. Destroy acts at once
// (Unity waits for the end of the frame), and a destroyed object compares equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private string _name = string.Empty;
        internal bool Destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed, bNull = b is null || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { DestroyImmediate(obj); }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.Components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.Children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // A Transform is skipped here without a message, whereas Unity logs an error and
                // keeps the component.
                if (c is Transform) return;
                c.gameObject.Components.Remove(c);
                DestroyComponent(c);
                return;
            }
            obj.Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                // No OnDisable is sent before OnDestroy here, unlike Unity, which disables an
                // enabled behaviour first.
                if (mb.Awoken) mb.Send("OnDestroy");
                MonoBehaviour.Live.Remove(mb);
            }
            c.Destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, null, t => { t.position = position; t.localRotation = rotation; });
        }

        // Copies a GameObject with its hierarchy and components, or a ScriptableObject. References to
        // objects inside the copied hierarchy point at their copies; other Unity objects are shared.
        // The copy is placed before its behaviours wake.
        private static T Instantiate<T>(T original, Transform parent, Action<Transform> place) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                // The copy gets no Awake or OnEnable here, while Unity sends both to a
                // ScriptableObject it copies.
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                copy.name = so.name + "(Clone)";
                CopyFields(so, copy, map);
                return (T)(Object)copy;
            }
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
            GameObject root = CopyHierarchy(source, parent, map);
            root.name = source.name + "(Clone)";
            place?.Invoke(root.transform);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component from) || from is Transform) continue;
                CopyFields(from, pair.Value, map);
                if (pair.Value is MonoBehaviour mb) MonoBehaviour.Live.Add(mb);
            }
            GameObject.Activate(root);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, hideFlags = source.hideFlags };
            copy.ActiveSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.SetParent(parent, false);
            foreach (Component c in source.Components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.Children) CopyHierarchy(child.gameObject, copy.transform, map);
            return copy;
        }

        private static readonly HashSet<Type> EngineTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(ScriptableObject) };

        // Public fields, as Unity serializes them; the engine's own components keep all their data.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Private fields marked SerializeField are not copied here, and public fields marked
            // NonSerialized are, which is the reverse of what Unity serializes.
            for (Type t = from.GetType(); t != null && !EngineTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly
                    | (t.Assembly == typeof(Object).Assembly ? BindingFlags.NonPublic : 0)))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array)
            {
                Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map), i);
                return result;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            // A value that Unity would not serialize, such as a dictionary, is shared with the
            // copy here, while Unity leaves that field of the clone as the clone's own initializer
            // set it.
            if (!type.IsDefined(typeof(SerializableAttribute), false) || value is Delegate) return value;
            object plain = RuntimeHelpers.GetUninitializedObject(type);
            for (Type t = type; t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(plain, CopyValue(f.GetValue(value), map));
            return plain;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool ActiveSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform { gameObject = this };
            Components.Add(t);
            transform = t;
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get { return ActiveSelf; } }
        public bool activeInHierarchy { get { return ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (ActiveSelf == value) return;
            // Turning an object off sends no OnDisable here, unlike Unity.
            ActiveSelf = value;
            if (value) Activate(this);
        }

        // Awake (once) and then OnEnable for every behaviour that is now active in the hierarchy.
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(false))
                mb.Enable();
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                MonoBehaviour.Live.Add(mb);
                if (activeInHierarchy) mb.Enable();
            }
            return c;
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.ActiveSelf) return;
            found.AddRange(go.Components.OfType<T>());
            foreach (Transform child in go.transform.Children) Collect(child.gameObject, includeInactive, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation { get { return parent == null ? localRotation : parent.rotation * localRotation; } }

        public Vector3 position
        {
            // Parent scale is left out of the world position here, whereas Unity scales the local
            // offset by the parents' scale.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parent != null) parent.Children.Remove(this);
            parent = newParent;
            if (newParent != null) newParent.Children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly List<(MonoBehaviour Owner, IEnumerator Routine, int Frame)> Coroutines = new List<(MonoBehaviour, IEnumerator, int)>();
        internal bool Awoken;

        /// <summary>
        /// Start is never sent, neither here nor by RunFrame, while Unity sends Start once before a
        /// behaviour's first Update.
        /// </summary>
        internal void Enable()
        {
            if (!Awoken) { Awoken = true; Send("Awake"); }
            if (!Destroyed) Send("OnEnable");
        }

        // Unity calls its messages by name, whatever their access.
        internal void Send(string message)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Coroutines.Add((this, routine, Time.frameCount));
        }

        // The host's frame: advances Time, calls Update on every live active behaviour, then resumes
        // the coroutines that yielded in an earlier frame.
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour mb in Live.ToArray())
                if (!mb.Destroyed && mb.Awoken && mb.gameObject.activeInHierarchy) mb.Send("Update");
            // What a routine yields is ignored, so each yield waits exactly one frame, whereas
            // Unity waits out WaitForSeconds or a nested routine.
            foreach (var c in Coroutines.ToArray())
            {
                if (c.Frame == Time.frameCount) continue;
                Coroutines.Remove(c);
                if (c.Owner != null && c.Owner.gameObject.activeInHierarchy && c.Routine.MoveNext()) Coroutines.Add((c.Owner, c.Routine, Time.frameCount));
            }
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity sends Awake and OnEnable to a new ScriptableObject, and this stub sends neither.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }
}
