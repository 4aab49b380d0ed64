// Stand-in for UnityEngine.Object, Component, Behaviour and GameObject: the scene objects the host keeps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            // Still readable after the object is destroyed in this stub, while Unity throws a
            // MissingReferenceException for the name of a destroyed object.
            get { return objectName; }
            set { objectName = value; }
        }

        internal static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a);
            bool aliveB = Alive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o);
        }

        public override bool Equals(object other)
        {
            return other is Object ? ReferenceEquals(this, other) : other == null && !Alive(this);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Scene.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Scene.Instantiate(original, parent);
        }

        public static void Destroy(Object obj)
        {
            Scene.Destroy(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            List<T> found = Scene.Find<T>(false);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Scene.Find<T>(false).ToArray();
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return Scene.Find<Object>(includeInactive).FindAll(type.IsInstanceOfType).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool started;
        internal bool onEnabled;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return owner.TryGetComponent(out component);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                Scene.Sync(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && Alive(owner) && owner.activeInHierarchy; }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool blank;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Scene.Register(this);
            // Every object here starts with a RectTransform, while a GameObject built with new in
            // Unity gets a plain Transform.
            Scene.Attach(this, new RectTransform());
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return active && (ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            Scene.ChangeHierarchy(this, () => active = value);
        }

        internal void SetActiveSilently(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }
            return Scene.AddComponent(this, type);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.destroyed)
                {
                    return component;
                }
            }
            // On a blank object a failed lookup goes to Scene.AddMissing instead of returning
            // null, which Unity would do.
            return blank ? Scene.AddMissing(this, type) : null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            foreach (Component c in components)
            {
                if (c is T match && !c.destroyed)
                {
                    component = match;
                    return true;
                }
            }
            component = default;
            return false;
        }

        // Searches this object and its active children, as Unity does; a blank object also looks in inactive
        // children and adds the component when none is found.
        public T GetComponentInChildren<T>()
        {
            T found = Search<T>(transform, blank);
            if (found != null)
            {
                return found;
            }
            return blank ? (T)(object)Scene.AddMissing(this, typeof(T)) : default;
        }

        private static T Search<T>(Transform t, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return default;
            }
            foreach (Component c in t.gameObject.components)
            {
                if (c is T match && !c.destroyed)
                {
                    return match;
                }
            }
            foreach (Transform child in t.children)
            {
                T found = Search<T>(child, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }
}
