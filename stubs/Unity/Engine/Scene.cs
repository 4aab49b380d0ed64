// Stand-in for the Unity scene: object registry, life-cycle messages, blank-scene filling, Instantiate, Destroy,
// coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxFillDepth = 6;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<Object> destroys = new List<Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly HashSet<Type> filling = new HashSet<Type>();
        private static int fillDepth;
        internal static int frame;

        private sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
        }

        internal static void Clear()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            filling.Clear();
            fillDepth = 0;
            frame = 0;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Attach(GameObject go, Component component)
        {
            component.owner = go;
            go.components.Add(component);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(go, component);
            Fill(component);
            Sync(component);
            return component;
        }

        internal static Component AddMissing(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                return null;
            }
            return go.AddComponent(type);
        }

        internal static List<T> Find<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (go is T match)
                {
                    found.Add(match);
                }
                foreach (Component c in go.components)
                {
                    if (c is T component && !c.destroyed)
                    {
                        found.Add(component);
                    }
                }
            }
            return found;
        }

        // ---- life cycle ----

        internal static bool Live(Component c)
        {
            if (c.destroyed || c.owner.destroyed)
            {
                return false;
            }
            return c is Behaviour b ? b.isActiveAndEnabled : c.owner.activeInHierarchy;
        }

        internal static void Sync(Component c)
        {
            if (c.destroyed || c is Transform)
            {
                return;
            }
            bool active = c.owner.activeInHierarchy;
            if (!c.awoken && active)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            bool want = c.awoken && Live(c);
            if (want != c.onEnabled && !c.destroyed)
            {
                c.onEnabled = want;
                Call(c, want ? "OnEnable" : "OnDisable");
            }
            if (!active && c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
        }

        internal static void ChangeHierarchy(GameObject go, Action change)
        {
            change();
            List<Component> subtree = new List<Component>();
            CollectComponents(go.transform, subtree);
            foreach (Component c in subtree)
            {
                Sync(c);
            }
        }

        private static void CollectComponents(Transform t, List<Component> into)
        {
            into.AddRange(t.gameObject.components);
            foreach (Transform child in t.children)
            {
                CollectComponents(child, into);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(InstanceMembers))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            methods[(type, name, argCount)] = found;
            return found;
        }

        // Sends a message such as "Update" to a component; an exception is logged and the loop goes on.
        internal static object Call(Component c, string name, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), name, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static List<Component> AllComponents()
        {
            List<Component> all = new List<Component>();
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.components)
                {
                    if (!(c is Transform))
                    {
                        all.Add(c);
                    }
                }
            }
            return all;
        }

        internal static void RunMessages()
        {
            List<Component> all = AllComponents();
            foreach (Component c in all)
            {
                if (!c.started && c.awoken && Live(c))
                {
                    c.started = true;
                    if (Call(c, "Start") is IEnumerator routine && c is MonoBehaviour mb)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
            }
            // Each message goes out once per call, with FixedUpdate between Update and LateUpdate.
            // Unity runs FixedUpdate on its fixed timestep, zero or more times per frame, and
            // before Update.
            foreach (string message in new[] { "Update", "FixedUpdate", "LateUpdate" })
            {
                foreach (Component c in all)
                {
                    if (c.started && Live(c))
                    {
                        Call(c, message);
                    }
                }
            }
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (Component c in AllComponents())
            {
                if (!c.destroyed && c.awoken)
                {
                    Call(c, message, args);
                }
            }
        }

        // ---- blank scene ----

        internal static void Fill(Component c)
        {
            Type type = c.GetType();
            filling.Add(type);
            fillDepth++;
            try
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(InstanceMembers))
                    {
                        if (IsSerialized(field) && field.GetValue(c) == null)
                        {
                            // A null serialized field of an Object type gets a fresh blank object,
                            // or a blank GameObject pair under the component, so the reference is
                            // set. Unity leaves an unassigned reference null.
                            field.SetValue(c, typeof(Object).IsAssignableFrom(field.FieldType)
                                ? MakeBlank(field.FieldType, field.Name, c.transform)
                                : MakePlain(field.FieldType, 0));
                        }
                    }
                }
            }
            finally
            {
                fillDepth--;
                filling.Remove(type);
            }
        }

        // As Unity's serializer does: a serialized [Serializable] class or List<T> is never null.
        private static object MakePlain(Type type, int depth)
        {
            bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            if (depth > MaxFillDepth || !(list || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && type != typeof(string)
                && !typeof(IEnumerable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)))
            {
                return null;
            }
            object value = Activator.CreateInstance(type);
            foreach (FieldInfo field in list ? new FieldInfo[0] : type.GetFields(InstanceMembers & ~BindingFlags.DeclaredOnly))
            {
                if (IsSerialized(field) && !typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(value) == null)
                {
                    field.SetValue(value, MakePlain(field.FieldType, depth + 1));
                }
            }
            return value;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField));
        }

        private static Object MakeBlank(Type type, string name, Transform under)
        {
            if (fillDepth > MaxFillDepth || filling.Contains(type) || type.IsAbstract)
            {
                return null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject holder = new GameObject(name + " parent");
                holder.blank = true;
                holder.transform.SetParent(under, false);
                GameObject go = new GameObject(name);
                go.blank = true;
                go.transform.SetParent(holder.transform, false);
                if (type == typeof(GameObject))
                {
                    return go;
                }
                return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            }
            if (type.GetConstructor(InstanceMembers & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        // ---- Instantiate / Destroy ----

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.blank = source.blank;
            clone.SetActiveSilently(source.activeSelf);
            CopyFields(source.transform, clone.transform, source, clone, true);
            clone.transform.SetParent(parent, false);
            // Only the source object's own components are cloned, and its children are not. Unity
            // clones the whole child hierarchy and remaps references into it. Here, references
            // into the source's children come back unset from CloneReference, and Fill then gives
            // them fresh blanks.
            for (int i = 1; i < source.components.Count; i++)
            {
                Attach(clone, (Component)Activator.CreateInstance(source.components[i].GetType(), true));
            }
            for (int i = 1; i < source.components.Count; i++)
            {
                CopyFields(source.components[i], clone.components[i], source, clone, false);
                Fill(clone.components[i]);
                MatchActive(source.components[i], clone.components[i]);
            }
            foreach (Component c in clone.components.ToArray())
            {
                Sync(c);
            }
            if (original is GameObject)
            {
                return clone;
            }
            int index = source.components.IndexOf((Component)original);
            return clone.components[index];
        }

        private static void CopyFields(Component from, Component to, GameObject source, GameObject clone, bool publicOnly)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(InstanceMembers))
                {
                    if (!IsSerialized(field) || (publicOnly && !field.IsPublic))
                    {
                        continue;
                    }
                    object value = field.GetValue(from);
                    if (value is Object reference)
                    {
                        field.SetValue(to, CloneReference(reference, source, clone));
                    }
                    else if (value is Array array)
                    {
                        field.SetValue(to, array.Clone());
                    }
                    else if (value is IList list)
                    {
                        IList own = field.GetValue(to) as IList ?? (IList)Activator.CreateInstance(value.GetType());
                        field.SetValue(to, own);
                        own.Clear();
                        // Items are added as they are, so [Serializable] items and references to
                        // the original's parts stay shared. Unity copies such items by value and
                        // remaps references into the clone.
                        foreach (object item in list)
                        {
                            own.Add(item);
                        }
                    }
                    else if (field.FieldType.IsValueType || value is string || field.GetValue(to) == null)
                    {
                        field.SetValue(to, value);
                    }
                }
            }
        }

        // The clone's own fresh parts start shown or hidden as the original's parts are.
        private static void MatchActive(Component from, Component to)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(InstanceMembers))
                {
                    GameObject a = field.GetValue(from) as GameObject ?? (field.GetValue(from) as Component)?.owner;
                    GameObject b = field.GetValue(to) as GameObject ?? (field.GetValue(to) as Component)?.owner;
                    if (IsSerialized(field) && a != null && b != null && a != b && b.blank)
                    {
                        b.SetActive(a.activeSelf);
                    }
                }
            }
        }

        // Assets and objects outside the original are shared; the original itself maps to the clone; other parts
        // of the original's hierarchy are left unset for the filler to make fresh blanks.
        private static Object CloneReference(Object reference, GameObject source, GameObject clone)
        {
            GameObject owner = reference as GameObject ?? (reference as Component)?.owner;
            if (owner == null)
            {
                return reference;
            }
            if (owner == source)
            {
                return reference is GameObject ? clone : clone.components[source.components.IndexOf((Component)reference)];
            }
            for (Transform t = owner.transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (t == source.transform)
                {
                    return null;
                }
            }
            return reference;
        }

        internal static void Destroy(Object obj)
        {
            if (Object.Alive(obj))
            {
                destroys.Add(obj);
            }
        }

        // End of frame: objects passed to Destroy go, with their children; OnDisable and OnDestroy are sent.
        internal static void RunDestroys()
        {
            Object[] due = destroys.ToArray();
            destroys.Clear();
            foreach (Object obj in due)
            {
                if (obj is GameObject go)
                {
                    DestroyNow(go);
                }
                else if (obj is Component c && !(c is Transform))
                {
                    DestroyComponent(c);
                    c.owner.components.Remove(c);
                }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyNow(child.gameObject);
            }
            foreach (Component c in go.components)
            {
                DestroyComponent(c);
            }
            Transform parent = go.transform.parent;
            if (!ReferenceEquals(parent, null))
            {
                parent.children.Remove(go.transform);
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c.onEnabled)
            {
                c.onEnabled = false;
                Call(c, "OnDisable");
            }
            if (c.awoken)
            {
                Call(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                CancelInvoke(mb, null);
            }
            c.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!Object.Alive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (Object.Alive(owner) ? owner.name : "null") + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner)
                {
                    co.finished = true;
                }
            }
        }

        internal static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished)
                {
                    continue;
                }
                if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy)
                {
                    co.finished = true;
                }
                else if (Ready(co))
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(co => co.finished);
        }

        private static bool Ready(Coroutine co)
        {
            if (co.yieldedFrame >= frame)
            {
                return false;
            }
            switch (co.waitFor)
            {
                case WaitForSeconds _:
                    return Time.time >= co.resumeAt;
                case WaitUntil until:
                    try
                    {
                        return until.predicate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        co.finished = true;
                        return false;
                    }
                case Coroutine inner:
                    return inner.finished;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.finished)
            {
                if (co.stack.Count == 0)
                {
                    co.finished = true;
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.finished = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = current;
                co.yieldedFrame = frame;
                if (current is WaitForSeconds wait)
                {
                    co.resumeAt = Time.time + wait.seconds;
                }
                return;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        }

        internal static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToArray())
            {
                if (!invokes.Contains(entry) || entry.due > Time.time)
                {
                    continue;
                }
                if (entry.repeat > 0f)
                {
                    entry.due += entry.repeat;
                }
                else
                {
                    invokes.Remove(entry);
                }
                if (Object.Alive(entry.target))
                {
                    Call(entry.target, entry.method);
                }
            }
            invokes.RemoveAll(e => !Object.Alive(e.target));
        }
    }
}
