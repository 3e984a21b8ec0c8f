// Stand-in for the Unity engine (not Unity's code): objects, game objects, components and their
// message methods, as the scripts use them. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = System.Threading.Interlocked.Increment(ref nextId);
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public override string ToString() => name;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) => Engine.Destroy(obj, false);

        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true);

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent);

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.SceneObjects().SelectMany(go => go.components).OfType<T>()
                .FirstOrDefault(c => !(c is Behaviour b) || b.enabled);
        }
    }

    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject constructing;
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent(typeof(RectTransform));
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];

        public int layer { get; set; }

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform parent = transform.parent;
                return parent == null ? !isAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            Lifecycle.HierarchyActivationChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (object attribute in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = ((RequireComponent)attribute).m_Type0;
                if (GetComponent(required) == null) AddComponent(required);
            }
            GameObject previous = constructing;
            constructing = this;
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                constructing = previous;
            }
            component.name = name;
            Cloner.InitializeSerializedFields(component);
            components.Add(component);
            if (activeInHierarchy && !Lifecycle.Suspended)
            {
                Lifecycle.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Hierarchy.DepthFirst(this).Where(go => includeInactive || go.activeChain)
                .SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Active itself and in all its parents, whether in the scene or in a prefab.</summary>
        internal bool activeChain => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeChain);
    }

    public class Component : Object
    {
        internal GameObject owner;

        protected Component()
        {
            owner = GameObject.constructing;
        }

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Lifecycle.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localPosition { get; set; }
        public Vector3 eulerAngles { get; set; }
        public Quaternion localRotation { get => Quaternion.Euler(eulerAngles); set => eulerAngles = value.eulerAngles; }

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentTransform == newParent) return;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            Lifecycle.HierarchyActivationChanged(gameObject, wasActive);
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

    }

    /// <summary>A rect follows its anchors, its sizeDelta and its parent's rect; a canvas is the size of the Screen.</summary>
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100), position, pivotValue = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => min; set { min = value; Changed(); } }
        public Vector2 anchorMax { get => max; set { max = value; Changed(); } }
        public Vector2 sizeDelta { get => size; set { size = value; Changed(); } }
        public Vector2 pivot { get => pivotValue; set => pivotValue = value; }
        public Vector2 anchoredPosition { get => position; set => position = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(position.x, position.y, localPosition.z); set { position = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); } }

        public Vector2 offsetMin
        {
            get => position - Vector2.Scale(size, pivotValue);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta = size - offset;
                position += Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => position + Vector2.Scale(size, Vector2.one - pivotValue);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta = size + offset;
                position += Vector2.Scale(offset, pivotValue);
            }
        }

        public Rect rect
        {
            get
            {
                if (IsRootCanvas) return new Rect(0, 0, Screen.width, Screen.height);
                Vector2 parentSize = ParentSize();
                float width = parentSize.x * (max.x - min.x) + size.x;
                float height = parentSize.y * (max.y - min.y) + size.y;
                return new Rect(-pivotValue.x * width, -pivotValue.y * height, width, height);
            }
        }

        bool IsRootCanvas => owner != null && GetComponent<Canvas>() != null && (parentTransform == null || parentTransform.GetComponentInParent<Canvas>() == null);

        Vector2 ParentSize()
        {
            return parentTransform is RectTransform parentRect ? new Vector2(parentRect.rect.width, parentRect.rect.height) : Vector2.zero;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float newSize)
        {
            Vector2 parentSize = ParentSize();
            if (axis == Axis.Horizontal)
                sizeDelta = new Vector2(newSize - parentSize.x * (max.x - min.x), size.y);
            else
                sizeDelta = new Vector2(size.x, newSize - parentSize.y * (max.y - min.y));
        }

        void Changed()
        {
            if (owner != null && owner.activeInHierarchy) Lifecycle.SendToHierarchy(owner, "OnRectTransformDimensionsChange");
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class PropertyAttribute : Attribute { }

    public enum RuntimeInitializeLoadType { BeforeSceneLoad }

    /// <summary>The engine calls such static methods when it starts, before the scene loads.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}
