// Stand-in for the phone under the engine (UnityEngine's Input and Screen): the host sets, through
// Engine, what the next frame sees: touches, the mouse, keys released and the gyroscope.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { Escape }

    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public struct Touch {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position, deltaPosition;
        public float deltaTime;
    }

    /// <summary>Off until the game enables it, as on a phone: till then the attitude stays at rest.</summary>
    public class Gyroscope {
        private Quaternion reading = Quaternion.identity;
        public bool enabled;
        public Quaternion attitude { get { return enabled ? reading : Quaternion.identity; } set { reading = value; } }
    }

    public static class Screen {
        public static int width = 1080, height = 1920;
        public static ScreenOrientation orientation;
    }

    public static class Input {
        internal static List<Touch> nextTouches = new List<Touch>();
        internal static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        internal static bool held;
        private static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static Dictionary<int, (Vector2 position, float time)> lastTouches = new Dictionary<int, (Vector2, float)>();
        private static bool wasHeld, down, up;

        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetKeyUp(KeyCode key) { return keys.Contains(key); }
        public static Gyroscope gyro { get; private set; } = new Gyroscope();

        // deltaPosition and deltaTime follow from the same finger's last frame.
        internal static void NextFrame() {
            touches = nextTouches.Select((t, finger) => {
                t.fingerId = finger;
                t.deltaTime = Time.deltaTime;
                if (t.phase != TouchPhase.Began && lastTouches.TryGetValue(finger, out var last)) {
                    t.deltaPosition = t.position - last.position;
                    t.deltaTime = Time.time - last.time;
                }
                lastTouches[finger] = (t.position, Time.time);
                return t;
            }).ToArray();
            keys = new HashSet<KeyCode>(nextKeys);
            down = held && !wasHeld;
            up = wasHeld && !held;
            wasHeld = held;
        }

        internal static void EndFrame() {
            nextTouches.Clear();
            nextKeys.Clear();
        }

        internal static void Clear() {
            EndFrame();
            lastTouches.Clear();
            touches = new Touch[0];
            keys.Clear();
            held = wasHeld = down = up = false;
            mousePosition = Vector3.zero;
            gyro = new Gyroscope();
        }
    }

    public static partial class Engine {
        /// <summary>A finger on the screen in the next frame; call once for each finger.</summary>
        public static void Touch(TouchPhase phase, Vector2 position) {
            Input.nextTouches.Add(new Touch { phase = phase, position = position });
        }

        /// <summary>The mouse's position and whether its left button is held, from the next frame on.</summary>
        public static void Mouse(Vector2 position, bool held) {
            Input.mousePosition = position;
            Input.held = held;
        }

        public static void KeyUp(KeyCode key) { Input.nextKeys.Add(key); }
    }
}
