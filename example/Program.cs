// The host's part of Unity: loads the arena, gives the player's input, runs the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// Counts frames from 1; the attribute handlers read it when they fire, so each line shows the
// frame of the change.
int frame = 0;
string result = null;
DropperTool dropper = null;
SceneLoader loader = null;
// GetComponent gives null for objects without a Blob, and Where(b => b) drops those through
// Object's implicit bool.
Blob[] Blobs() => Engine.Objects.Select(g => g.GetComponent<Blob>()).Where(b => b).ToArray();

UnityEngine.Random.InitState(2);
Director.OnGameWon += () => result = "OnGameWon";
Director.OnGameLost += () => result = "OnGameLost";
SceneManager.BuildScenes = new[] { "Arena", "Meadow", "Crater" };
// LoadScene clears every object before raising sceneLoaded, so each load, LoadNext's included,
// rebuilds the arena here and points dropper and loader at the new objects.
SceneManager.sceneLoaded += scene => {
    (dropper, loader) = Arena.Build();
    foreach (var blob in Blobs()) {
        blob.OnAttributeChanged += (name, value) => Console.WriteLine($"frame {frame}: {blob.gameObject.name} {name} = {value}");
    }
};
SceneManager.LoadScene(0);
// Stops when Application.isPlaying turns false or after 36000 frames, 600 seconds at Frame's
// default 1/60 s; timeScale holds the last printed speed.
for (float timeScale = 1; Application.isPlaying && ++frame <= 36000;) {
    // One click a second, at frames 10, 70, 130…: Select gets 0, 1, 2, 0… and the mouse x is 250 +
    // frame % 300, so 260 at frame 10 and 320 at frame 70. Pressed is emptied after each frame, so
    // the click counts once.
    if (frame % 60 == 10) {
        dropper.Select(frame / 60 % 3);
        Input.mousePosition = new Vector3(250 + frame % 300, 150, 0);
        Input.Pressed.Add(0);
    }
    if (frame == 120) {
        Input.Pressed.Add(KeyCode.E);
    }
    // Held is never emptied by the engine, so button 1 stays down for frames 150 to 179; it is
    // released before frame 180 runs.
    if (frame == 150) {
        Input.Held.Add(1);
    } else if (frame == 180) {
        Input.Held.Remove(1);
    }
    // Axes is emptied after every frame, so the mouse movement must be set again each time.
    Input.Axes["Mouse X"] = 1;
    Engine.Frame();
    if (Time.timeScale != timeScale) {
        Console.WriteLine($"frame {frame}: Time.timeScale = {timeScale = Time.timeScale}");
    }
    // Only teams with blobs left appear, e.g. "team 1: 2". LoadNext's reload replaces loader
    // through the handler, so Quit goes to the new scene's loader.
    if (result != null) {
        var left = Blobs().GroupBy(b => b.TeamID).Select(t => $"team {t.Key}: {t.Count()}");
        Console.WriteLine($"frame {frame}: {result}, blobs left: {string.Join(", ", left)}");
        loader.LoadNext();
        Console.WriteLine($"LoadNext: scene {SceneManager.GetActiveScene()} is active");
        loader.Quit();
    }
}
Console.WriteLine(result == null ? "no team won within 36000 frames; stopping" : "Quit: the frame loop has ended");

// Builds the arena as the game's scene holds it, serialized fields set before Awake.
public static class Arena {
    public const int Ground = 8, Wall = 9, Blobs = 10, Droplets = 11;

    /// <summary>
    /// Sets fields by name through reflection on the target's runtime type, private ones included;
    /// a base class's private fields aren't found, and an unknown name makes GetField return null
    /// so SetValue throws.
    /// </summary>
    public static T Set<T>(T target, params (string, object)[] fields) {
        foreach (var (field, value) in fields) {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
        return target;
    }

    /// <summary>
    /// The component is added while the object is inactive, so AddComponent sends no Awake;
    /// reactivating then sends Awake and OnEnable with the fields already set. Behaviours already
    /// there get OnDisable and OnEnable again.
    /// </summary>
    public static T Add<T>(GameObject gameObject, params (string, object)[] fields) where T : MonoBehaviour, new() {
        gameObject.SetActive(false);
        var component = Set(gameObject.AddComponent<T>(), fields);
        gameObject.SetActive(true);
        return component;
    }

    public static GameObject Box(string name, int layer, Vector3 position, Vector3 size) {
        var box = new GameObject(name) { layer = layer };
        box.AddComponent<BoxCollider>();
        (box.transform.position, box.transform.localScale) = (position, size);
        return box;
    }

    public static GameObject Child(GameObject parent, string name) {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// A unit box on the Blobs layer with a Rigidbody, so physics moves it; each of the four
    /// attributes gets _max 4. SizeCurve.Evaluate(2) here is 1 + (2 − 1) × (2 − 1) / (4 − 1) = 4/3.
    /// </summary>
    public static Blob Blob(int team, Vector3 position) {
        var blob = Box($"blob {team}", Blobs, position, Vector3.one);
        blob.AddComponent<Rigidbody>();
        blob.AddComponent<Animator>();
        return Add<Blob>(blob, ("TeamID", team), ("Attributes", new[] { "size", "speed", "jump", "dash" }.Select(name => Set(new BlobAttribute { Name = name }, ("_max", 4f))).ToList()),
            ("JumpUpStrength", 4f), ("JumpForwardStrength", 2.5f), ("BounceOffStrength", 4f), ("Vision", 8f), ("AttackRange", 1.6f), ("AttackWindow", 0.3f),
            ("DashStrength", 6f), ("BounceOffMask", new LayerMask(1 << Wall)), ("DetectionMask", new LayerMask(1 << Blobs | 1 << Droplets)),
            ("SizeCurve", new AnimationCurve(new Keyframe(1, 1), new Keyframe(4, 2))));
    }

    public static GameObject Droplet(string attribute) {
        var droplet = Box($"{attribute} droplet", Droplets, Vector3.zero, Vector3.one * 0.4f);
        droplet.AddComponent<Rigidbody>();
        Add<Droplet>(droplet, ("AttributeName", attribute), ("AttributeMod", 1), ("GroundMask", new LayerMask(1 << Ground)),
            ("Drop", Child(droplet, "Drop")), ("Splash", Child(droplet, "Splash")));
        droplet.SetActive(false);
        return droplet;
    }

    public static Director Director() => Add<Director>(new GameObject("Director"),
        ("WinAnim", new GameObject("Win panel").AddComponent<Animator>()), ("LoseAnim", new GameObject("Lose panel").AddComponent<Animator>()));

    /// <summary>
    /// Ground is 16 × 16 with its top at y = 0; each wall is 1 thick, 3 high and 18 long, centred
    /// 8.5 out, so its inner face meets the ground's edge at 8.
    /// </summary>
    public static (DropperTool, SceneLoader) Build() {
        Box("Ground", Ground, new Vector3(0, -0.5f, 0), new Vector3(16, 1, 16));
        foreach (var (x, z) in new[] { (0, 1), (0, -1), (1, 0), (-1, 0) }) {
            Box("Wall", Wall, new Vector3(x * 8.5f, 1.5f, z * 8.5f), new Vector3(x == 0 ? 18 : 1, 3, z == 0 ? 18 : 1));
        }
        var camera = Add<RotateCamera>(new GameObject("Main Camera"), ("Sensitivity", 20f)).transform;
        (camera.position, camera.rotation) = (new Vector3(0, 14, -12), Quaternion.LookRotation(new Vector3(0, -14, 12), Vector3.up));
        camera.gameObject.AddComponent<Camera>();
        Director();
        var dropper = Add<DropperTool>(new GameObject("Dropper tool"), ("Droplets", new List<GameObject> { Droplet("size"), Droplet("speed"), Droplet("dash") }),
            ("Target", new GameObject("Target")), ("DropHeight", 3f), ("Mask", new LayerMask(1 << Ground)));
        for (int i = 0; i < 3; i++) {
            Blob(1, new Vector3(4 * i - 4, 0.5f, -5)).gameObject.name = $"blob 1.{i + 1}";
            Blob(2, new Vector3(4 * i - 4, 0.5f, 5)).gameObject.name = $"blob 2.{i + 1}";
        }
        return (dropper, new GameObject("Scene loader").AddComponent<SceneLoader>());
    }
}
