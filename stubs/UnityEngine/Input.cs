// Engine stand-in: replaces UnityEngine's Input, Touch, KeyCode, Screen, orientations and iPhoneKeyboard for running the game's scripts outside the engine; the host feeds touches, keys and the device orientation.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position, deltaPosition;
    }

    public enum KeyCode { Escape = 27 }

    public enum DeviceOrientation { LandscapeLeft, LandscapeRight }

    public enum ScreenOrientation { LandscapeLeft, LandscapeRight }

    public static class Input
    {
        internal static Touch[] current = new Touch[0];
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static DeviceOrientation orientation = DeviceOrientation.LandscapeLeft;

        public static int touchCount => current.Length;
        /// <summary>A copy of this frame's touches, as the engine returns.</summary>
        public static Touch[] touches => (Touch[])current.Clone();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static Vector3 mousePosition => Vector3.zero;
        public static DeviceOrientation deviceOrientation => orientation;
    }

    public static class Screen
    {
        public static int width => 1024;
        public static int height => 768;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class iPhoneKeyboard
    {
        public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
    }
}
