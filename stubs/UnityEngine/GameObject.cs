// Stand-in for UnityEngine.GameObject: holds a Transform and components, activation, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_pendingOwner;

        internal List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal bool m_asset;           // a prefab held by Resources: never active in the scene
        string m_tag = "Untagged";
        int m_layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            if (components == null)
                return;
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform))
                    AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_transform = (Transform)CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
            m_components.Add(m_transform);
            PlayerLoop.Register(this);
        }

        internal Component CreateComponent(Type type)
        {
            GameObject saved = s_pendingOwner;
            s_pendingOwner = this;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_gameObject = this;
                return c;
            }
            finally
            {
                s_pendingOwner = saved;
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed)
                    return false;
                Transform p = m_transform.m_parent;
                if ((object)p == null)
                    return !m_asset;
                return p.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            m_activeSelf = value;
            PlayerLoop.SyncTree(this);
        }

        public string tag
        {
            get { return m_tag; }
            // Any string is taken as a tag here, unlike Unity, which reports a tag not defined in
            // the project as an error.
            set { m_tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            // An undefined tag just gives false in this stub, unlike Unity, which reports it as an
            // error.
            return m_tag == tag;
        }

        public int layer
        {
            get { return m_layer; }
            // Any int is kept here, unlike Unity, which reports an error for a layer outside 0 to
            // 31.
            set { m_layer = value; }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // A destroyed object gives null here, unlike Unity, where calling AddComponent on a
            // destroyed object throws a MissingReferenceException.
            if (m_destroyed)
                return null;
            if (componentType == typeof(Transform))
                return null;
            if (componentType == typeof(RectTransform))
            {
                if (m_transform is RectTransform)
                    return null;
                m_transform = m_transform.ReplaceWithRect();
                return m_transform;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("Cannot add component of type '" + componentType.Name + "'");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && GetComponent(req) == null)
                        AddComponent(req);
            }
            Component c = CreateComponent(componentType);
            m_components.Add(c);
            if (Builder.IsBuilding)
                Inspector.FillBlanks(c);
            Behaviour b = c as Behaviour;
            if (b != null)
                PlayerLoop.Added(b);
            return c;
        }

        static bool Fits(Component c, Type type)
        {
            return !c.m_destroyed && type.IsInstanceOfType(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T && !c.m_destroyed)
                    return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (Fits(c, type))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
                if (c is T && !c.m_destroyed)
                    list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return default(T);
            T here = GetComponent<T>();
            if (here != null)
                return here;
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                T found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in m_components)
                if (c is T && !c.m_destroyed)
                    list.Add((T)(object)c);
            foreach (Transform child in m_transform.m_children.ToArray())
                child.m_gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy)
                    continue;
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        // Name, or a path "a/b/c" ("/a/b" from a root), active objects only.
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in PlayerLoop.AllObjects())
                    if (go.name == name && go.activeInHierarchy)
                        return go;
                return null;
            }
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in PlayerLoop.AllObjects())
            {
                if (go.name != first || !go.activeInHierarchy)
                    continue;
                if (rooted && (object)go.m_transform.m_parent != null)
                    continue;
                Transform t = rest == null ? go.m_transform : go.m_transform.Find(rest);
                if ((object)t != null && t.m_gameObject.activeInHierarchy)
                    return t.m_gameObject;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
                return;
            // OnDisable for the whole tree first, then OnDestroy, as Unity does.
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree)
                foreach (Component c in go.m_components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.m_live)
                    {
                        b.m_live = false;
                        PlayerLoop.SendMessage(b, PlayerLoop.Msg.OnDisable);
                    }
                }
            foreach (GameObject go in tree)
                foreach (Component c in go.m_components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null)
                        b.SendDestroyMessages();
                }
            Transform parent = m_transform.m_parent;
            if ((object)parent != null)
                parent.m_children.Remove(m_transform);
            m_transform.m_parent = null;
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
                go.m_destroyed = true;
            }
        }

        internal void CollectTree(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform child in m_transform.m_children.ToArray())
                child.m_gameObject.CollectTree(list);
        }
    }
}
