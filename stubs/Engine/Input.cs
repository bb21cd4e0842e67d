// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode: headless; a finger is on the screen only
// while Simulation.Drag holds it (one touch, a phase a frame); a key (the Android back key is Escape) is
// down for the one frame after Simulation.PressKey.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Touch[] held = new Touch[0];

        public static int touchCount { get { return held.Length; } }

        public static Touch[] touches { get { return held; } }

        public static bool anyKey { get { return false; } }

        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        internal static KeyCode keyDown;

        public static bool GetKeyDown(KeyCode key)
        {
            return key == keyDown;
        }
    }
}
