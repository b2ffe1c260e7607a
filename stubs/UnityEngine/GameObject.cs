// Stand-in for the game engine's scene object (UnityEngine): registry for Find, active state, components, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        // Every live scene object, in creation order (assets loaded by Resources are not in it).
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        private readonly Transform m_Transform;
        private readonly bool m_IsAsset;
        private bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        // An asset (a loaded prefab) is never active and never runs its components.
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = (Transform)AddComponentRaw(typeof(Transform));
            if (!asset)
            {
                s_All.Add(this);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// This stub accepts any int as the layer, unlike Unity, which allows only layers 0 to 31
        /// and logs an error for any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// This stub stores any string as the tag, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsAsset || !m_ActiveSelf)
                {
                    return false;
                }
                Transform p = m_Transform.parent;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf != value)
            {
                m_ActiveSelf = value;
                RefreshTree();
            }
        }

        // Runs Awake/OnEnable/OnDisable for every behaviour below whose active state changed.
        internal void RefreshTree()
        {
            foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true))
            {
                b.Refresh();
            }
        }

        // Active objects only; "a/b" walks children, a leading '/' asks for a root object.
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in s_All.ToArray())
            {
                if (go.name != first || (rooted && (object)go.transform.parent != null))
                {
                    continue;
                }
                Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
                if ((object)t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component c = AddComponentRaw(componentType);
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b != null)
            {
                b.Refresh();
            }
            return c;
        }

        // Creates and attaches without running any message; public array fields get an empty array
        // as the engine's serializer gives them.
        internal Component AddComponentRaw(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            foreach (FieldInfo f in componentType.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType.IsArray && !f.IsInitOnly && f.GetValue(c) == null)
                {
                    f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
            }
            m_Components.Add(c);
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b != null)
            {
                Engine.s_Behaviours.Add(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // Depth first, this object first; inactive objects are skipped unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_Components)
            {
                if (c is T)
                {
                    list.Add((T)(object)c);
                }
            }
            for (int i = 0; i < m_Transform.childCount; i++)
            {
                m_Transform.GetChild(i).gameObject.CollectInChildren(list, includeInactive);
            }
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        // Calls the method of that name (taking no argument or one that fits value) on every
        // behaviour of this object, private methods included.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b == null || b.m_Destroyed)
                {
                    continue;
                }
                MethodInfo m = Messages.FindForArgument(b.GetType(), methodName, value);
                if (m != null)
                {
                    received = true;
                    Messages.Invoke(b, m, m.GetParameters().Length == 0 ? null : new object[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // Own components first (OnDisable, OnDestroy), then the children, then the object itself.
        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    c.DestroyComponent();
                }
            }
            for (int i = m_Transform.childCount - 1; i >= 0; i--)
            {
                m_Transform.GetChild(i).gameObject.DestroyNow();
            }
            m_Transform.Link(null);
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }

        // Copies the tree under src (without the root's parent) and records each copy in map;
        // no message runs here.
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name);
            go.layer = src.layer;
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.m_Components)
            {
                if (!(c is Transform))
                {
                    map[c] = go.AddComponentRaw(c.GetType());
                }
            }
            for (int i = 0; i < src.transform.childCount; i++)
            {
                CloneTree(src.transform.GetChild(i).gameObject, map).transform.Link(go.transform);
            }
            return go;
        }
    }
}
