// Stand-in for UnityEngine.Input: the keys the host hands in; no device is read, and touches reach the game through the event system.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public float pressure { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        static Input()
        {
            EngineHost.FrameEnded += EndFrame;
        }

        public static bool touchPressureSupported
        {
            get { return false; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }

        // Down and held until the end of the next frame, up in the frame after.
        internal static void PressKey(KeyCode key)
        {
            down.Add(key);
            held.Add(key);
        }

        static void EndFrame()
        {
            up.Clear();
            up.UnionWith(held);
            held.Clear();
            down.Clear();
        }
    }
}
