// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform and
// RectTransform. Positions are translation only (no rotation or scale). See README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID,
    }

    /// <summary>Base of every engine object; a destroyed object compares equal to null, as in Unity.</summary>
    public class Object : Il2CppObjectBase
    {
        private string _name = string.Empty;

        public Object()
        {
        }

        public Object(IntPtr pointer)
            : base(pointer)
        {
        }

        internal bool Destroyed { get; set; }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static bool operator ==(Object? a, Object? b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        public override bool Equals(object? other) => other is Object o && this == o;

        public override int GetHashCode() => Pointer.GetHashCode();

        /// <summary>Copies a hierarchy with its components; references inside it point at the copies.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var copies = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = GameObject.Copy(original, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component source)
                {
                    CopyFields(source, (Component)pair.Value, copies);
                }
            }

            if (instantiateInWorldSpace)
            {
                copy.transform.localPosition = original.transform.position;
            }

            copy.transform.SetParent(parent, instantiateInWorldSpace);
            copy.SetActive(original.activeSelf);
            return copy;
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => PlayerLoop.PendingDestroy.Add(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyNow();
            }
            else if (obj is Component component && !component.Destroyed)
            {
                component.gameObject.RemoveComponent(component);
            }
        }

        /// <summary>The stand-in has one scene, which never unloads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// The sort mode is ignored here, so results come in the order the objects were created.
        /// Unity sorts by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        private static bool IsNull(Object? obj) => obj is null || obj.Destroyed;

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType!)
            {
                if (type == typeof(Transform))
                {
                    continue; // The hierarchy itself is rebuilt by GameObject.Copy.
                }

                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object? value = field.GetValue(source);
                    field.SetValue(target, value is Object obj && copies.TryGetValue(obj, out Object? copy) ? copy : value);
                }
            }
        }
    }

    /// <summary>A scene object: a transform, components and an active flag.</summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();

        private readonly List<Component> _components = new();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = (Transform)AddComponent(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Activates or deactivates; behaviours that become active get OnEnable.</summary>
        public void SetActive(bool value)
        {
            // In this stub, deactivating sends no OnDisable, and disabled behaviours among the
            // children still get OnEnable. Unity sends OnDisable and skips disabled behaviours.
            bool wasActive = activeInHierarchy;
            _active = value;
            if (!wasActive && activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false))
                {
                    PlayerLoop.Send(behaviour, "OnEnable");
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            ConstructorInfo? wrapper = type.GetConstructor(new[] { typeof(IntPtr) });
            var component = (Component)(wrapper != null ? wrapper.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(type, nonPublic: true)!);
            component.gameObject = this;
            _components.Add(component);
            // Awake is never called in this stub. Unity calls Awake before OnEnable when a
            // component is added to an active object.
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                PlayerLoop.Send(behaviour, "OnEnable");
            }

            return component;
        }

        public T? GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() where T : class => _components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        public T? GetComponentInChildren<T>(bool includeInactive) where T : class => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        internal static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { _active = false };
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            foreach (Component component in source._components.Where(c => c is not Transform))
            {
                copies[component] = copy.AddComponent(component.GetType());
            }

            foreach (Transform child in source.transform.Children)
            {
                GameObject childCopy = Copy(child.gameObject, copies);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy._active = child.gameObject._active;
            }

            return copy;
        }

        internal void RemoveComponent(Component component)
        {
            _components.Remove(component);
            component.Destroyed = true;
        }

        /// <summary>
        /// Destroying sends neither OnDisable nor OnDestroy in this stub, while Unity sends both to
        /// the object's behaviours.
        /// </summary>
        internal void DestroyNow()
        {
            if (Destroyed)
            {
                return;
            }

            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }

            transform.SetParent(null, false);
            _components.ForEach(c => c.Destroyed = true);
            Destroyed = true;
            All.Remove(this);
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found) where T : class
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }

            found.AddRange(gameObject._components.OfType<T>());
            foreach (Transform child in gameObject.transform.Children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }
    }

    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        public Component()
        {
        }

        public Component(IntPtr pointer)
            : base(pointer)
        {
        }

        public GameObject gameObject { get; internal set; } = null!;

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() where T : class => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T? GetComponentInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    /// <summary>A component that can be enabled.</summary>
    public class Behaviour : Component
    {
        public bool enabled = true;

        public Behaviour()
        {
        }

        public Behaviour(IntPtr pointer)
            : base(pointer)
        {
        }
    }

    /// <summary>A script; the player loop calls its OnEnable, Update and LateUpdate.</summary>
    public class MonoBehaviour : Behaviour
    {
        protected MonoBehaviour()
        {
        }

        public MonoBehaviour(IntPtr pointer)
            : base(pointer)
        {
        }
    }

    /// <summary>Position and place in the hierarchy.</summary>
    public class Transform : Component
    {
        private readonly List<Transform> _children = new();

        public Vector3 localPosition;

        public Transform? parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public int childCount => _children.Count;

        internal IReadOnlyList<Transform> Children => _children;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>A descendant by its path of names, such as "a/b".</summary>
        public Transform? Find(string path)
        {
            Transform? current = this;
            foreach (string part in path.Split('/'))
            {
                current = current?._children.FirstOrDefault(c => c.name == part);
            }

            return current;
        }

        /// <summary>
        /// A root transform reports 0 here. Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parent?._children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (parent == null)
            {
                return;
            }

            parent._children.Remove(this);
            parent._children.Insert(Math.Min(index, parent._children.Count), this);
        }

        /// <summary>
        /// Returns the vector unchanged, while Unity applies the transform's rotation and scale.
        /// </summary>
        public Vector3 TransformVector(Vector3 vector) => vector;

        /// <summary>
        /// Only the position is subtracted here. Unity also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    /// <summary>A UI transform: a rectangle of a width and height centred on its position.</summary>
    public sealed class RectTransform : Transform
    {
        public float width;
        public float height;

        /// <summary>Bottom left, top left, top right and bottom right, in world space.</summary>
        public void GetWorldCorners(Il2CppStructArray<Vector3> fourCornersArray)
        {
            Vector3 center = position;
            float halfWidth = width / 2f;
            float halfHeight = height / 2f;
            // These corners assume the rectangle is centred on its position, with no rotation or
            // scale. Unity derives them from the rect, its pivot and the whole transform.
            fourCornersArray[0] = new Vector3(center.x - halfWidth, center.y - halfHeight, center.z);
            fourCornersArray[1] = new Vector3(center.x - halfWidth, center.y + halfHeight, center.z);
            fourCornersArray[2] = new Vector3(center.x + halfWidth, center.y + halfHeight, center.z);
            fourCornersArray[3] = new Vector3(center.x + halfWidth, center.y - halfHeight, center.z);
        }
    }
}
