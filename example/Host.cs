using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host's part, which the engine and the app play on the phone: the app's activity, the scenes
/// and assets that the bundles hold, the frames, and the input, clicks and animation events.
/// </summary>
public static class Host {
    /// <summary>
    /// Each frame advances Time.time by this much, so "wait 1" runs 50 frames; it matches the 0.02
    /// s step that the stub's Rigidbody.AddForce assumes.
    /// </summary>
    public const float FrameTime = 0.02f;
    /// <summary>
    /// Kept between commands so that "mouse move" reports the button as the last "mouse down" or
    /// "mouse up" left it.
    /// </summary>
    private static bool mouseHeld;

    /// <summary>The app's activity: assets from example/assets, callbacks printed.</summary>
    public class Activity {
        /// <summary>
        /// A missing file gives null, which AssetBundle.CreateFromMemory in this program rejects
        /// with ArgumentNullException.
        /// </summary>
        public byte[] getUnityAssets(string name) {
            string path = Path.Combine(AppContext.BaseDirectory, "assets", name);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// These are reached only by name through AndroidJavaObject's reflection (GetMethod with
        /// the given name), so their names and public access must stay as they are; each only
        /// prints.
        /// </summary>
        public void unityEngineIsLoaded() { Console.WriteLine("host: unityEngineIsLoaded"); }
        public void onUnityBackPressed() { Console.WriteLine("host: onUnityBackPressed"); }
        public void onCleanUpFinish() { Console.WriteLine("host: onCleanUpFinish"); }
    }

    /// <summary>Registers the scenes and assets and opens the first scene: the loader, or the one named.</summary>
    public static void Start(bool editor, string firstScene) {
        // Set before any scene is built, so Awake and Start already see the chosen value.
        Application.isEditor = editor;
        Engine.activity = new Activity();
        Engine.AddScene("main", BuildMain);
        Engine.AddScene("ChampionPlatform", BuildChampionPlatform);
        Engine.AddScene("Golem", BuildGolem);
        Engine.AddAsset("knight_prefab", BuildKnight);
        // LoadLevelAsync builds the scene at once in this program; a name not registered above
        // throws KeyNotFoundException from the scene table.
        if (firstScene != null) Application.LoadLevelAsync(firstScene);
        else new GameObject("MainSceneLoader").AddComponent<MainSceneLoader>();
        // This first frame runs Start on everything the first scene made before any command is
        // read.
        Engine.Frame(FrameTime);
    }

    /// <summary>Runs one command, then one frame (wait: frames for that long; scene: only prints).</summary>
    public static void Run(string line) {
        // Extra spaces give no empty words, and a blank line returns without running a frame.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0]) {
        case "wait":
            // Seconds are turned into a whole number of frames, for example "wait 1" gives 1 /
            // 0.02 = 50 frames; a zero or negative time runs none, and no extra frame follows.
            for (int i = (int)Math.Round(Number(w[1]) / FrameTime); i > 0; i--) Engine.Frame(FrameTime);
            return;
        case "scene":
            // Lists every object in the scene list, inactive ones too but not unspawned assets,
            // and runs no frame.
            foreach (var g in Engine.SceneObjects()) Console.WriteLine(Describe(g));
            return;
        case "touch":
            // Words come in groups of phase, x and y, all passed in the same frame; phase names
            // ignore case, and a trailing group with fewer than three words is dropped.
            for (int i = 1; i + 2 < w.Length; i += 3) Engine.Touch(Enum.Parse<TouchPhase>(w[i], true), Point(w, i + 1));
            break;
        case "mouse":
            // Any word other than "move" sets the held state, true only for "down", so "up" or
            // anything else releases the button.
            if (w[1] != "move") mouseHeld = w[1] == "down";
            Engine.Mouse(Point(w, 2), mouseHeld);
            break;
        case "key":
            // Only a key release is sent, since this command has no key-down form.
            Engine.KeyUp(Enum.Parse<KeyCode>(w[1], true));
            break;
        case "gyro":
            // The four numbers are taken as x, y, z and w and replace the attitude outright.
            Input.gyro.attitude = new Quaternion(Number(w[1]), Number(w[2]), Number(w[3]), Number(w[4]));
            break;
        default:
            // Any other first word names an active object; the remaining words, joined by single
            // spaces, become the message's one argument, or null when there are none.
            var target = GameObject.Find(w[0]);
            if (target) target.SendMessage(w[1], w.Length > 2 ? string.Join(" ", w.Skip(2)) : null);
            else Console.WriteLine("no active object " + w[0]);
            break;
        }
        // Input and messages are followed by exactly one frame so their effects show before the
        // next command.
        Engine.Frame(FrameTime);
    }

    public static string Describe(GameObject g) {
        string path = g.name;
        // Builds the full path by walking up the parents, for example "Golem/Muzzle" for the
        // muzzle child.
        for (var p = g.transform.parent; p != null; p = p.parent) path = p.gameObject.name + "/" + path;
        string line = path + (g.activeInHierarchy ? " active " : " inactive ") + g.transform.position;
        var animator = g.GetComponent<Animator>();
        if (animator) line += " animator=" + animator.state + " speed=" + animator.speed;
        var renderer = g.GetComponent<Renderer>();
        // Reading renderer.material makes the renderer's own copy of its shared material on first
        // use, so describing an object can create that copy.
        if (renderer) line += " material=" + renderer.material + " texture=" + renderer.material.GetTexture("_MainTex");
        var audio = g.GetComponent<AudioSource>();
        if (audio && audio.isPlaying) line += " playing=" + audio.clip;
        var camera = g.GetComponent<Camera>();
        if (camera) line += " fov=" + camera.fieldOfView;
        return line;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any system locale.
    /// </summary>
    private static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    private static Vector2 Point(string[] w, int i) { return new Vector2(Number(w[i]), Number(w[i + 1])); }

    private static GameObject MainCamera(Vector3 position) {
        // The MainCamera tag is what lets Camera.main find this camera.
        var camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.transform.position = position;
        camera.AddComponent<Camera>();
        return camera;
    }

    private static MouseOrbitController Orbit(GameObject camera) {
        var orbit = camera.AddComponent<MouseOrbitController>();
        orbit.minLimit = new Vector2(-360, 0);
        orbit.maxLimit = new Vector2(360, 60);
        return orbit;
    }

    private static void SceneControllerWithMask() {
        var controller = new GameObject("SceneController").AddComponent<SceneController>();
        controller.blackMask = new GameObject("BlackMask");
        controller.blackMask.transform.parent = controller.transform;
        controller.blackMask.AddComponent<LoadingAnimation>();
    }

    private static void BuildMain() {
        Orbit(MainCamera(new Vector3(0, 1, -5)));
        SceneControllerWithMask();
        new GameObject("NativeListener").AddComponent<NativeListener>();
        var data = new GameObject("Data").AddComponent<Data>();
        data.standardMat = new Material { name = "standard" };
        data.transparentMat = new Material { name = "transparent" };
        new GameObject("ObjReader").AddComponent<ObjReader>();
    }

    private static void BuildChampionPlatform() {
        var spawner = new GameObject("Spawner") { tag = "Spawner" };
        var orbit = Orbit(MainCamera(new Vector3(0, 1, -5)));
        orbit.transform.rotation = Quaternion.Euler(10, 0, 0);
        // _target is private, so it is set by reflection; if the field is renamed, GetField
        // returns null and this line throws NullReferenceException.
        typeof(MouseOrbitController).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(orbit, spawner.transform);
        SceneControllerWithMask();
        // One object per ButtonType value, named after it, so a command such as the value's name
        // followed by a method can reach each handler.
        foreach (ButtonType type in Enum.GetValues<ButtonType>())
            new GameObject(type.ToString()).AddComponent<ButtonHandler>().handlerType = type;
    }

    private static GameObject BuildKnight() {
        // knight_armour is not parented to the knight; it is reached only through the third Skins
        // entry.
        var model = new GameObject("knight_armour");
        model.AddComponent<Animator>();
        model.AddComponent<MeshRenderer>();
        var knight = new GameObject("knight_prefab");
        var champion = knight.AddComponent<ChampionController>();
        champion.allStates = new[] { "Idle", "Dance", "Attack", "Taunt" };
        champion.skins = new[] {
            new Skins(new Texture2D { name = "knight_red" }), new Skins(new Texture2D { name = "knight_blue" }), new Skins(model)
        };
        knight.AddComponent<Animator>();
        knight.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "knight" };
        // The stub's Physics.Raycast hits only SphereColliders, so this collider is what lets rays
        // from touches hit the knight.
        knight.AddComponent<SphereCollider>().radius = 1;
        return knight;
    }

    private static void BuildGolem() {
        MainCamera(new Vector3(0, 1, -5)).AddComponent<GyroController>();
        var golem = new GameObject("Golem");
        golem.transform.position = new Vector3(0, 0, 5);
        golem.AddComponent<Animator>();
        var controller = golem.AddComponent<GolemController>();
        controller.aSourceSceneMusic = Child(golem, "Music").AddComponent<AudioSource>();
        controller.aSourceSceneMusic.clip = new AudioClip("golem_music");
        controller.aSource = Child(golem, "Effects").AddComponent<AudioSource>();
        controller.shootClips = new[] { new AudioClip("shoot_1"), new AudioClip("shoot_2") };
        controller.knifeClip = new AudioClip("knife");
        // Built as an asset, the bullet stays out of the scene until Instantiate copies it in.
        controller.bullet = Engine.BuildAsset(() => {
            var bullet = new GameObject("Bullet");
            bullet.AddComponent<Rigidbody>();
            return bullet;
        });
        controller.bulletPosition = Child(golem, "Muzzle").transform;
        // Golem stands at (0, 0, 5) with no rotation, so this local offset puts the muzzle at
        // world (1, 2, 5).
        controller.bulletPosition.localPosition = new Vector3(1, 2, 0);
        controller.pSystem = controller.bulletPosition.gameObject.AddComponent<ParticleSystem>();
        foreach (string action in new[] { "Attack", "Roar" })
            new GameObject("Golem" + action).AddComponent<GolemAction>().animName = action;
    }

    private static GameObject Child(GameObject parent, string name) {
        var child = new GameObject(name);
        // The parent setter keeps the world pose, so the new child starts with a local offset of
        // minus the parent's position until localPosition is set.
        child.transform.parent = parent.transform;
        return child;
    }
}
