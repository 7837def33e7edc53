// Stand-in for UnityEngine.AndroidJavaClass: a Java class, served by the C# stand-in registered under its name.
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }

        /// <summary>
        /// Makes standIn's static methods serve the Java class className.
        /// </summary>
        internal static void Register(string className, Type standIn)
        {
            standIns[className] = standIn;
        }
    }
}
