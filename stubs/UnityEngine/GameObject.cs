// Stand-in for UnityEngine.GameObject (Unity is not on this machine): components, activation with Awake/OnEnable/OnDisable, messages and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool isActiveSelf = true;
        internal bool isPrefab;
        Transform theTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            tag = "Untagged";
            theTransform = rectTransform ? new RectTransform() : new Transform();
            attachSilently(theTransform);
            allObjects.Add(this);
        }

        public Transform transform
        {
            get { return theTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag { get; set; }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return isActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return isActiveSelf && !destroyed && (theTransform.parent == null ? !isPrefab : theTransform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        internal void setActiveSelfSilently(bool value)
        {
            isActiveSelf = value;
        }

        internal void attachSilently(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public void SetActive(bool value)
        {
            if (isActiveSelf == value || destroyed)
            {
                return;
            }
            changeActivation(() => isActiveSelf = value);
        }

        internal void changeActivation(Action change)
        {
            List<GameObject> tree = subtree();
            var before = tree.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now && !before[i])
                {
                    tree[i].didActivate();
                }
                else if (!now && before[i])
                {
                    tree[i].didDeactivate();
                }
            }
        }

        internal List<GameObject> subtree()
        {
            var list = new List<GameObject>();
            collect(list);
            return list;
        }

        void collect(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform child in theTransform.children.ToArray())
            {
                child.gameObject.collect(list);
            }
        }

        internal void awakeTree()
        {
            foreach (GameObject go in subtree())
            {
                if (go.activeInHierarchy)
                {
                    go.didActivate();
                }
            }
        }

        internal void didActivate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b && !b.destroyed)
                {
                    b.activate();
                }
            }
        }

        internal void didDeactivate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b && !b.destroyed)
                {
                    b.deactivate();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(theTransform is RectTransform))
                {
                    var rect = new RectTransform();
                    theTransform.replaceWith(rect);
                    components[components.IndexOf(theTransform)] = rect;
                    rect.owner = this;
                    theTransform = rect;
                }
                return theTransform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.initSerializedDefaults(c);
            attachSilently(c);
            foreach (RequireComponent r in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (activeInHierarchy && c is Behaviour b)
            {
                b.activate();
            }
            return c;
        }

        internal void removeComponent(Component c)
        {
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            foreach (GameObject go in subtree())
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    result.AddRange(go.GetComponents(type));
                }
            }
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentsInParent<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var result = new List<T>();
            for (Transform t = theTransform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    received |= Messages.send(mb, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = theTransform; t != null; t = t.parent)
            {
                // Every object up the parent chain is sent the message with DontRequireReceiver,
                // so the options argument is ignored and nothing is logged when no receiver is
                // found; Unity logs an error under RequireReceiver.
                t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            foreach (GameObject go in subtree())
            {
                if (go.activeInHierarchy)
                {
                    // Each active object is sent the message with DontRequireReceiver, so the
                    // options argument is ignored here; Unity logs an error under RequireReceiver
                    // when no receiver is found.
                    go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in allObjects.ToArray())
                {
                    if (!root.destroyed && root.transform.parent == null && root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                return null;
            }
            return allObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that was never defined just matches nothing here and gives null, unlike Unity,
            // which throws a UnityException for an undefined tag.
            return allObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array in this stub, whereas Unity throws a
            // UnityException.
            return allObjects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
        }

        internal override void destroyNow()
        {
            if (destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            foreach (Transform child in theTransform.children.ToArray())
            {
                child.gameObject.destroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b)
                {
                    b.teardown(wasActive);
                }
                c.destroyed = true;
            }
            if (theTransform.parent != null)
            {
                theTransform.parent.children.Remove(theTransform);
            }
            destroyed = true;
            allObjects.Remove(this);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] methods(Type type, string name)
        {
            MethodInfo[] found;
            if (!cache.TryGetValue((type, name), out found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
                }
                found = list.ToArray();
                cache[(type, name)] = found;
            }
            return found;
        }

        public static bool has(MonoBehaviour target, string name)
        {
            return methods(target.GetType(), name).Length > 0;
        }

        public static bool send(MonoBehaviour target, string name, object value)
        {
            MethodInfo[] found = methods(target.GetType(), name);
            if (found.Length == 0)
            {
                return false;
            }
            MethodInfo m = found.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                ?? found.FirstOrDefault(x => x.GetParameters().Length == 0)
                ?? found[0];
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            try
            {
                object result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine)
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                FrameLoop.reportException(e.InnerException);
            }
            return true;
        }
    }
}
