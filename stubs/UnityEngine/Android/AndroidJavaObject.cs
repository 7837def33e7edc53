// Stand-in for UnityEngine.AndroidJavaObject: there is no Java VM; a call goes to the static method of the same name on the C# stand-in registered for the Java class (see AndroidJavaClass.Register).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal static readonly Dictionary<string, Type> standIns = new Dictionary<string, Type>();

        private readonly string className;
        private readonly Type standIn;

        internal AndroidJavaObject(string className)
        {
            if (!standIns.TryGetValue(className, out standIn))
                throw new InvalidOperationException("java.lang.ClassNotFoundException: " + className);
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        private object Invoke(string methodName, object[] args)
        {
            MethodInfo method = standIn.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.GetTypeArray(args), null);
            if (method == null)
                throw new MissingMethodException("java.lang.NoSuchMethodError: " + className + "." + methodName);
            return method.Invoke(null, args);
        }
    }
}
