// Stand-in for the Unity engine's Object/GameObject/Component model (UnityEngine); not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name = "";
        internal bool Destroyed;
        internal bool DestroyQueued;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name
        {
            get => _name;
            set => _name = value ?? "";
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Compares references only, so a destroyed object does not equal null here. In Unity,
        /// Equals treats a destroyed object as equal to null, as its == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => _id;

        private static bool IsNull(Object o) => o is null || o.Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !obj.DestroyQueued)
            {
                obj.DestroyQueued = true;
                StubRuntime.PendingDestroys.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the target (or its root) alive when
        /// a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal virtual void DestroyNow()
        {
            Destroyed = true;
            Live.Remove(this);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            AttachComponent(rect ? new RectTransform() : new Transform());
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; private set; }

        /// <summary>Every stand-in object lives in the one loaded scene.</summary>
        public SceneManagement.Scene scene => new(true);

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            Transform.ChangeActivity(transform, () => _activeSelf = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && transform is not RectTransform)
            {
                var rect = new RectTransform();
                transform.MoveTo(rect);
                Components[Components.IndexOf(transform)] = rect;
                rect.gameObject = this;
                transform.DestroyBase();
                transform = rect;
                return rect;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                behaviour.Activate();
            }
            return component;
        }

        private void AttachComponent(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            if (component is Transform t)
            {
                transform = t;
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => Components.Where(c => !c.Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Gather(transform, includeInactive, list);
            return list.ToArray();
        }

        private static void Gather<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.Children)
            {
                Gather(child, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Behaviour b in Components.OfType<Behaviour>().ToArray())
            {
                if (!b.Destroyed && b.Awoken && b.isActiveAndEnabled)
                {
                    b.Call("OnDisable");
                }
            }
            foreach (Component c in Components.ToArray())
            {
                if (c is Behaviour b && b.Awoken && !b.Destroyed)
                {
                    b.Call("OnDestroy");
                }
                if (!c.Destroyed)
                {
                    c.DestroyBase();
                }
            }
            transform.parent?.Children.Remove(transform);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal void DestroyBase() => base.DestroyNow();

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                return;
            }
            if (this is Behaviour b && b.Awoken)
            {
                if (b.isActiveAndEnabled)
                {
                    b.Call("OnDisable");
                }
                b.Call("OnDestroy");
            }
            gameObject.Components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool Awoken;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (Awoken && gameObject.activeInHierarchy && !Destroyed)
                {
                    Call(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;

        internal void Activate()
        {
            if (!Awoken)
            {
                Awoken = true;
                Call("Awake");
            }
            if (_enabled && !Destroyed && gameObject.activeInHierarchy)
            {
                Call("OnEnable");
            }
        }

        internal void Call(string message) => StubRuntime.Send(this, message);
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts the routine even when the object is inactive, unlike Unity, which refuses to
            // start a coroutine on an inactive GameObject and logs an error.
            var coroutine = new Coroutine(this, routine);
            StubRuntime.Coroutines.Add(coroutine);
            StubRuntime.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Done = true;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new();
        private Transform _parent;

        internal Transform()
        {
        }

        public virtual Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// This property can only be written here, unlike Unity's localEulerAngles, which can also
        /// be read.
        /// </summary>
        public Vector3 localEulerAngles
        {
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            // World position here is only the sum of local positions up the parent chain, and
            // parent rotation and scale are ignored, unlike in Unity. For example, with a parent
            // at (10,0,0) scaled by 2, a child at local (1,0,0) is at (11,0,0) here but at
            // (12,0,0) in Unity.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent => _parent;

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }
            ChangeActivity(this, () =>
            {
                Vector3 world = position;
                _parent?.Children.Remove(this);
                _parent = parent;
                _parent?.Children.Add(this);
                if (worldPositionStays)
                {
                    // Only the world position is kept when reparenting, unlike Unity, which also
                    // keeps world rotation and scale when worldPositionStays is true.
                    position = world;
                }
            });
        }

        /// <summary>Runs the change, then Awake/OnEnable or OnDisable on every behaviour below root whose object became active or inactive.</summary>
        internal static void ChangeActivity(Transform root, Action change)
        {
            var behaviours = new List<Behaviour>();
            Collect(root, behaviours);
            var before = behaviours.Select(b => b.gameObject.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < behaviours.Count; i++)
            {
                Behaviour b = behaviours[i];
                bool after = b.gameObject.activeInHierarchy;
                if (b.Destroyed || after == before[i])
                {
                    continue;
                }
                if (after)
                {
                    b.Activate();
                }
                else if (b.enabled)
                {
                    b.Call("OnDisable");
                }
            }
        }

        private static void Collect(Transform t, List<Behaviour> list)
        {
            list.AddRange(t.gameObject.Components.OfType<Behaviour>());
            foreach (Transform child in t.Children.ToArray())
            {
                Collect(child, list);
            }
        }

        internal void MoveTo(Transform other)
        {
            other._parent = _parent;
            if (_parent != null)
            {
                _parent.Children[_parent.Children.IndexOf(this)] = other;
            }
            other.Children.AddRange(Children);
            foreach (Transform child in Children)
            {
                child._parent = other;
            }
            other.localPosition = localPosition;
            other.localScale = localScale;
            other.localRotation = localRotation;
            Children.Clear();
            _parent = null;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }
            _parent.Children.Remove(this);
            _parent.Children.Insert(Math.Clamp(index, 0, _parent.Children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>The descendant at a '/'-separated path of child names, or null.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>
        /// Subtracts the world position only, unlike Unity, which also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 worldPoint) => worldPoint - position;

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new(100f, 100f);

        public Vector2 anchoredPosition { get; set; }

        /// <summary>Under a RectTransform parent the pivot sits at the anchor reference point plus anchoredPosition (no scale, no rotation).</summary>
        public override Vector3 localPosition
        {
            get => parent is RectTransform ? AnchorReference() + anchoredPosition : base.localPosition;
            set
            {
                if (parent is RectTransform)
                {
                    anchoredPosition = (Vector2)value - AnchorReference();
                }
                else
                {
                    base.localPosition = value;
                }
            }
        }

        private Vector2 AnchorReference()
        {
            Rect outer = ((RectTransform)parent).rect;
            Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return new Vector2(outer.x + outer.width * anchor.x, outer.y + outer.height * anchor.y);
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world (screen) units.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // Corners are the rect offset by position alone, unlike Unity, which also applies
            // rotation and lossy scale, so corners differ under any scaled or rotated parent.
            Rect r = rect;
            Vector3 p = position;
            corners[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            corners[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            corners[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            corners[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform owner)
                {
                    Vector2 outer = owner.rect.size;
                    size += Vector2.Scale(outer, anchorMax - anchorMin);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene
    {
        private readonly bool _loaded;

        internal Scene(bool loaded)
        {
            _loaded = loaded;
        }

        public bool IsValid() => _loaded;
    }
}
