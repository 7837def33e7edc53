// Stand-in for UnityEngine.Input: the keys and touches the host hands in; no device is read.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];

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
            get { return (Touch[])current.Clone(); }
        }

        public static int touchCount
        {
            get { return current.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return current[index];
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

        // The touches from now on; after a frame the ended ones lift and the others rest.
        internal static void SetTouches(Touch[] touches)
        {
            current = touches ?? new Touch[0];
        }

        static void EndFrame()
        {
            up.Clear();
            up.UnionWith(held);
            held.Clear();
            down.Clear();
            List<Touch> resting = new List<Touch>();
            foreach (Touch touch in current)
            {
                if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                {
                    Touch rest = touch;
                    rest.phase = TouchPhase.Stationary;
                    resting.Add(rest);
                }
            }
            current = resting.ToArray();
        }
    }
}
