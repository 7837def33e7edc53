// Stand-in for UnityEngine.Object and ScriptableObject: identity, destroyed-equals-null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextID;

        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        internal string m_Name = "";
        internal HideFlags m_HideFlags;

        public Object()
        {
            RegisterObject();
        }

        internal void RegisterObject()
        {
            m_InstanceID = ++s_NextID;
            EngineHost.objects.Add(this);
        }

        // Components share their GameObject's name.
        internal virtual Object NameHolder { get { return this; } }

        public string name
        {
            get { return NameHolder.m_Name; }
            set { NameHolder.m_Name = value; }
        }

        public HideFlags hideFlags
        {
            get { return m_HideFlags; }
            set { m_HideFlags = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_Destroyed;
            bool yNull = (object)y == null || y.m_Destroyed;
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            return (object)o != null ? this == o : other == null && m_Destroyed;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public static Object Instantiate(Object original)
        {
            return EngineHost.Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)EngineHost.Clone(original);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
        {
            T clone = (T)EngineHost.Clone(original);
            GameObject go = clone as GameObject ?? (clone as Component)?.m_GameObject;
            if (go != null)
                go.m_Transform.SetParent(parent, worldPositionStays);
            return clone;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go != null)
                go.m_Transform.Root.m_GameObject.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        // Scene objects only (GameObjects and components of objects active in the hierarchy), in creation order.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (Object o in EngineHost.objects)
            {
                GameObject go = o as GameObject ?? (o as Component)?.m_GameObject;
                if (!o.m_Destroyed && go != null && type.IsInstanceOfType(o) && go.activeInHierarchy)
                    found.Add(o);
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Live;

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)EngineHost.Create(type);
            EngineHost.WakeScriptable(so);
            return so;
        }
    }
}
