// Stands in for the Unity engine's scene graph (namespace UnityEngine): objects that compare equal
// to null once destroyed, game objects with components and a transform of translation and scale,
// behaviours, box colliders, an orthographic camera over the screen, and Instantiate's deep copy.
// The host plays Unity's player loop through StandIn.StandInGame.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        private bool m_Destroyed;
        private static readonly List<Object> s_Doomed = new List<Object>();

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aGone = Gone(a), bGone = Gone(b);
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        private static bool Gone(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        // As in Unity, the object lives on until the frame ends.
        public static void Destroy(Object o)
        {
            if (o != null) s_Doomed.Add(o);
        }

        public static void DestroyImmediate(Object o)
        {
            if (o != null) o.Remove();
        }

        internal virtual void Remove()
        {
            m_Destroyed = true;
        }

        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be copied in this stub. Any other Object, a component
            // included, throws InvalidCastException here, whereas Unity's Instantiate copies the
            // component's whole object and returns the copied component.
            return ((GameObject)original).Clone();
        }

        internal Object Copy()
        {
            return (Object)MemberwiseClone();
        }

        // What Unity runs after the host's tick: every live behaviour's Update, then the frame's
        // destroys.
        internal static void EndFrame()
        {
            foreach (var mb in GameObject.Active<MonoBehaviour>())
                if (mb.enabled) mb.Update();
            var doomed = s_Doomed.ToArray();
            s_Doomed.Clear();
            foreach (var o in doomed) DestroyImmediate(o);
        }

        // A new scene: every object is gone at once.
        internal static void DestroyAll()
        {
            foreach (var go in GameObject.s_All.ToArray()) DestroyImmediate(go);
            s_Doomed.Clear();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;
        public int layer;

        /// <summary>
        /// Unity names a game object made this way "New Game Object"; this stub names it
        /// "GameObject".
        /// </summary>
        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            s_All.Add(this);
            Add(new Transform());
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool on)
        {
            // Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the
            // object's behaviours.
            m_Active = on;
        }

        public Component AddComponent(Type type)
        {
            return Add((Component)Activator.CreateInstance(type, true));
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component Add(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            // Awake runs at once here even when the object is inactive; Unity holds it back until
            // the object first becomes active.
            c.Awake();
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)m_Components.Find(c => c is T);
        }

        public Component[] GetComponents(Type type)
        {
            return m_Components.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
        }

        // This object first, then its children depth first; inactive ones only when asked for.
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            if (includeInactive || activeInHierarchy) Collect(type, includeInactive, found);
            return found.ToArray();
        }

        private void Collect(Type type, bool includeInactive, List<Component> found)
        {
            found.AddRange(GetComponents(type));
            foreach (var child in transform.m_Children)
                if (includeInactive || child.gameObject.m_Active) child.gameObject.Collect(type, includeInactive, found);
        }

        internal override void Remove()
        {
            if (this == null) return;
            transform.parent = null;
            base.Remove();
            foreach (var child in transform.m_Children.ToArray()) child.gameObject.Remove();
            foreach (var c in m_Components.ToArray()) c.Remove();
            s_All.Remove(this);
        }

        // The copy of the hierarchy, each component copied field by field. A reference to an object
        // inside the copy is pointed at the copy's own; delegates are dropped.
        internal GameObject Clone()
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(this, null, map);
            foreach (var pair in map)
                if (pair.Value is Component && !(pair.Value is Transform)) Remap((Component)pair.Value, map);
            foreach (var pair in map)
                if (pair.Value is Component && !(pair.Value is Transform)) ((Component)pair.Value).Awake();
            return copy;
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, m_Active = src.m_Active };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.parent = parent;
            // The copy's root keeps the original's place in the world.
            go.transform.localPosition = parent == null ? src.transform.position : src.transform.localPosition;
            go.transform.localScale = parent == null ? src.transform.lossyScale : src.transform.localScale;
            go.transform.localRotation = src.transform.localRotation;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                // MemberwiseClone is shallow, so a list or array field is shared between the
                // original and the copy, whereas Unity's Instantiate gives the copy its own
                // serialized lists and arrays.
                var k = (Component)c.Copy();
                k.m_GameObject = go;
                go.m_Components.Add(k);
                map[c] = k;
            }
            foreach (var child in src.transform.m_Children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    var v = f.GetValue(c);
                    Object inside;
                    if (v is Delegate) f.SetValue(c, null);
                    else if (v is Object && map.TryGetValue((Object)v, out inside)) f.SetValue(c, inside);
                }
        }

        // The components of a type on every live, active object, for the engine's own searches.
        internal static List<T> Active<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var go in s_All)
                if (go.activeInHierarchy) found.AddRange(Array.ConvertAll(go.GetComponents(typeof(T)), c => (T)c));
            return found;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public Component[] GetComponentsInChildren(Type type) { return m_GameObject.GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        internal virtual void Awake() { }
        internal virtual void OnDestroy() { }

        internal override void Remove()
        {
            if (this == null) return;
            base.Remove();
            OnDestroy();
            if (!(this is Transform)) m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal virtual void Update() { }
    }

    // A box in the object's own space, as NGUI gives its widgets.
    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center - size * 0.5f), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(center + size * 0.5f));
                return b;
            }
        }
    }

    // Translation and scale; rotation stays the identity.
    public sealed class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Transform m_Parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Keeps the local values, as NGUITools.AddChild and the add-on set them right after.
        public Transform parent
        {
            get { return m_Parent; }
            // Unity's parent setter keeps the world position and adjusts the local values. This
            // one leaves localPosition and localScale as they were, so the world position moves
            // with the new parent.
            set
            {
                if (!ReferenceEquals(m_Parent, null)) m_Parent.m_Children.Remove(this);
                m_Parent = value;
                if (!ReferenceEquals(value, null)) value.m_Children.Add(this);
            }
        }

        public Transform root { get { return ReferenceEquals(m_Parent, null) ? this : m_Parent.root; } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = p - position;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (var t = this; t != null; t = t.parent)
                if (t == ancestor) return true;
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }
    }

    // Orthographic, centred on its position: the screen's height spans twice orthographicSize.
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Unity's cameras start with an orthographicSize of 5; this stub starts at 1, so by
        /// default the screen's height spans two world units.
        /// </summary>
        public float orthographicSize = 1f;
        public int cullingMask = -1;

        private float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) * PixelsPerUnit + Screen.width / 2f,
                (p.y - c.y) * PixelsPerUnit + Screen.height / 2f, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3((s.x - Screen.width / 2f) / PixelsPerUnit + c.x,
                (s.y - Screen.height / 2f) / PixelsPerUnit + c.y, s.z + c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            return ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
        }
    }
}
