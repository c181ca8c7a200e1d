// Stand-in for the engine's components and services (UnityEngine): camera and raycast, rigidbody,
// particles, audio, animator, renderer and material, prefs, and the Android bridge to the app.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public struct Ray {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit {
        public Transform transform;
        public float distance;
    }

    public class Camera : Behaviour {
        public float fieldOfView = 60;

        public static Camera main {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }

        /// <summary>A perspective ray from the screen size, the field of view and the camera's pose.</summary>
        public Ray ScreenPointToRay(Vector3 position) {
            float tan = MathF.Tan(fieldOfView * MathF.PI / 360), aspect = (float)Screen.width / Screen.height;
            var direction = new Vector3((2 * position.x / Screen.width - 1) * tan * aspect, (2 * position.y / Screen.height - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public class SphereCollider : Component {
        public float radius = 0.5f;
    }

    public static class Physics {
        /// <summary>The nearest SphereCollider that the ray meets within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = new RaycastHit { distance = maxDistance };
            foreach (var sphere in Object.FindObjectsOfType<SphereCollider>()) {
                Vector3 toOrigin = ray.origin - sphere.transform.position;
                float b = Vector3.Dot(toOrigin, ray.direction);
                float discriminant = b * b - Vector3.Dot(toOrigin, toOrigin) + sphere.radius * sphere.radius;
                if (discriminant < 0) continue;
                float distance = -b - MathF.Sqrt(discriminant);
                if (distance < 0) distance = -b + MathF.Sqrt(discriminant);
                if (distance >= 0 && distance <= hitInfo.distance) hitInfo = new RaycastHit { transform = sphere.transform, distance = distance };
            }
            return hitInfo.transform != null;
        }
    }

    public class Rigidbody : Component {
        public float mass = 1;
        public Vector3 velocity;

        /// <summary>The force acts for one physics step of 0.02 s.</summary>
        public void AddForce(Vector3 force) { velocity += force / mass * 0.02f; }

        /// <summary>
        /// Moves by velocity in Update with no gravity, unlike Unity, whose rigidbodies fall under
        /// gravity by default.
        /// </summary>
        private void Update() { transform.position += velocity * Time.deltaTime; }
    }

    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
    }

    public class AudioClip : Object {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where it turns false once a non-looping
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour {
        public float speed = 1;
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>The state last played.</summary>
        public string state { get; private set; }

        /// <summary>
        /// The state changes at once and transitionDuration is ignored, unlike Unity, which blends
        /// over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { state = stateName; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out var value) && value; }
    }

    public class Texture2D : Object { }

    public class Mesh : Object {
        public Vector3[] vertices;
        public int[] triangles;
    }

    public class Material : Object {
        private Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public Material() { }

        public Material(Material source) {
            name = source.name;
            textures = new Dictionary<string, Texture2D>(source.textures);
        }

        public void SetTexture(string name, Texture2D value) { textures[name] = value; }
        public Texture2D GetTexture(string name) { return textures.TryGetValue(name, out var t) ? t : null; }
    }

    public class Renderer : Component {
        public Material sharedMaterial;
        private Material ownMaterial;

        /// <summary>The renderer's own copy of the shared material, made on first use.</summary>
        public Material material {
            get { return ownMaterial ??= sharedMaterial != null ? new Material(sharedMaterial) : new Material(); }
            set { ownMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public static class PlayerPrefs {
        internal static Dictionary<string, int> prefs = new Dictionary<string, int>();

        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static int GetInt(string key, int defaultValue) { return prefs.TryGetValue(key, out var v) ? v : defaultValue; }
    }

    /// <summary>The app's side: calls go by reflection to the C# object that Engine.activity holds.</summary>
    public class AndroidJavaObject : IDisposable {
        private object target;

        internal AndroidJavaObject(object target) { this.target = target; }

        /// <summary>
        /// fieldName is ignored and the activity is always returned, unlike Unity, which reads the
        /// named static Java field.
        /// </summary>
        public T GetStatic<T>(string fieldName) { return (T)(object)new AndroidJavaObject(Engine.activity); }
        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        public void Dispose() { }

        private object Invoke(string methodName, object[] args) {
            return target.GetType().GetMethod(methodName).Invoke(target, args);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(null) { }
    }
}
