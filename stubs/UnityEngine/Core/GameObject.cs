// Stand-in for UnityEngine.GameObject: active state, components (RequireComponent honoured), component queries, SendMessage, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal bool m_IsActive = true;
        internal int m_Layer;
        internal string m_Tag = "Untagged";
        [NonSerialized] internal List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            Attach(new Transform());
            EngineHost.roots.Add(m_Transform);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        // For Instantiate: no Transform yet, the clone's components are attached one by one.
        internal GameObject(bool bare)
        {
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (m_Transform == null && c is Transform t)
                m_Transform = t;
            if (c is Behaviour b)
                EngineHost.behaviours.Add(b);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_IsActive; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_IsActive)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_IsActive == value)
                return;
            bool was = activeInHierarchy;
            m_IsActive = value;
            EngineHost.ActiveChanged(this, was);
        }

        /// <summary>
        /// This stub stores any int as the layer, unlike Unity, which accepts only layers 0 to 31
        /// and logs an error for other values.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        /// <summary>
        /// Any string is stored as the tag here, unlike Unity, which throws when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsInstanceOfType(m_Transform))
                return m_Transform;
            if (componentType == typeof(RectTransform))
                return ToRectTransform();
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent with invalid type " + componentType, this);
                return null;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                        AddComponent(t);
            var c = (Component)EngineHost.Create(componentType);
            Attach(c);
            if (!EngineHost.holding && activeInHierarchy)
                EngineHost.Wake(c);
            return c;
        }

        // Unity swaps the Transform for a RectTransform when one is added.
        RectTransform ToRectTransform()
        {
            Transform old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            rt.m_Children = old.m_Children;
            foreach (Transform child in rt.m_Children)
                child.m_Parent = rt;
            List<Transform> siblings = old.Siblings;
            siblings[siblings.IndexOf(old)] = rt;
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            rt.localPosition = old.m_LocalPosition;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T found)
                    return found;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T found)
                    results.Add(found);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            InChildren(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            InChildren(this, includeInactive, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            InChildren(this, includeInactive, results, false);
        }

        public T GetComponentInParent<T>()
        {
            var list = new List<T>();
            GetComponentsInParent(false, list);
            return list.Count > 0 ? list[0] : default(T);
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    foreach (Component c in t.m_GameObject.m_Components)
                        if (c is T found)
                            results.Add(found);
        }

        // Depth first, the object itself first; an inactive object hides its whole subtree unless includeInactive.
        static bool InChildren<T>(GameObject go, bool includeInactive, List<T> results, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return false;
            foreach (Component c in go.m_Components)
                if (c is T found)
                {
                    results.Add(found);
                    if (firstOnly)
                        return true;
                }
            foreach (Transform child in go.m_Transform.m_Children)
                if (InChildren(child.m_GameObject, includeInactive, results, firstOnly))
                    return true;
            return false;
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        // Every component that has a method of that name (any access) taking nothing or the value gets it.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            // The object's active state is not checked here, so components on an inactive
            // GameObject still receive the call, unlike Unity, which sends no messages to inactive
            // objects.
            foreach (Component c in m_Components.ToArray())
            {
                if (c.m_Destroyed)
                    continue;
                MethodInfo m = EngineHost.FindMethod(c.GetType(), methodName, mi =>
                {
                    ParameterInfo[] ps = mi.GetParameters();
                    return ps.Length == 0 || (ps.Length == 1 && (value == null
                        ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)));
                });
                if (m == null)
                    continue;
                received = true;
                EngineHost.Call(m, c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
        }

        // Active objects only; "a/b" matches b under a, a leading '/' asks for a root.
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (Object o in EngineHost.objects)
            {
                var go = o as GameObject;
                if (go == null || go.m_Destroyed || go.m_Name != parts[parts.Length - 1] || !go.activeInHierarchy)
                    continue;
                Transform t = go.m_Transform;
                int i = parts.Length - 2;
                for (; i >= 0 && t.m_Parent != null && t.m_Parent.m_GameObject.m_Name == parts[i]; i--)
                    t = t.m_Parent;
                if (i < 0 && (!name.StartsWith("/") || t.m_Parent == null))
                    return go;
            }
            return null;
        }
    }
}
