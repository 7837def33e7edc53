// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with persistent calls (set from scene data) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // One call wired in the scene: a method of target, found by name, taking no argument or the one stored here
    // that fits its parameter type.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string stringArgument;
        public float floatArgument;
        public int intArgument;
        public bool boolArgument;
        public Object objectArgument;

        internal void Invoke()
        {
            if (target == null || string.IsNullOrEmpty(methodName))
            {
                return;
            }
            MethodInfo best = null;
            int bestScore = 0;
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                int score = method.Name == methodName ? Score(method.GetParameters()) : 0;
                if (score > bestScore)
                {
                    best = method;
                    bestScore = score;
                }
            }
            if (best == null)
            {
                Debug.LogError(string.Format("UnityEvent: {0} has no public method {1} with none or one argument", target.GetType().Name, methodName));
                return;
            }
            ParameterInfo[] parameters = best.GetParameters();
            best.Invoke(target, parameters.Length == 0 ? null : new object[] { Argument(parameters[0].ParameterType) });
        }

        // Prefers the overload that takes the argument the data sets: a method without parameters when none is set.
        int Score(ParameterInfo[] parameters)
        {
            bool hasArgument = !string.IsNullOrEmpty(stringArgument) || floatArgument != 0f || intArgument != 0 || boolArgument || objectArgument != null;
            if (parameters.Length == 0)
            {
                return hasArgument ? 1 : 3;
            }
            if (parameters.Length > 1)
            {
                return 0;
            }
            Type type = parameters[0].ParameterType;
            if (type == typeof(string))
            {
                return string.IsNullOrEmpty(stringArgument) ? 2 : 3;
            }
            if (type == typeof(float))
            {
                return floatArgument == 0f ? 2 : 3;
            }
            if (type == typeof(int))
            {
                return intArgument == 0 ? 2 : 3;
            }
            if (type == typeof(bool))
            {
                return boolArgument ? 3 : 2;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(objectArgument) ? 3 : 2;
            }
            return 0;
        }

        object Argument(Type type)
        {
            if (type == typeof(string))
            {
                return stringArgument;
            }
            if (type == typeof(float))
            {
                return floatArgument;
            }
            if (type == typeof(int))
            {
                return intArgument;
            }
            if (type == typeof(bool))
            {
                return boolArgument;
            }
            return type.IsInstanceOfType(objectArgument) ? objectArgument : null;
        }
    }

    [Serializable]
    public class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> m_Listeners;

        internal List<Delegate> listeners
        {
            get
            {
                if (m_Listeners == null)
                {
                    m_Listeners = new List<Delegate>();
                }
                return m_Listeners;
            }
        }

        // Persistent calls first, then a copy of the runtime listeners.
        internal List<Delegate> InvokePersistentCalls()
        {
            if (m_PersistentCalls != null)
            {
                foreach (PersistentCall call in m_PersistentCalls.ToArray())
                {
                    call.Invoke();
                }
            }
            return new List<Delegate>(listeners);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (Delegate listener in InvokePersistentCalls())
            {
                ((UnityAction)listener)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in InvokePersistentCalls())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}
