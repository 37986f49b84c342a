// Stand-in for Unity's objects, components, their messages, and the host's frame loop.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    internal static readonly List<Object> Doomed = new();

    /// <summary>
    /// True for any non-null reference; unlike Unity, a destroyed object still tests true after the
    /// frame that removes it.
    /// </summary>
    public static implicit operator bool(Object obj) => obj is not null;

    public static void Destroy(Object obj) => Doomed.Add(obj);

    internal virtual void Kill() { }

    // Copies the object and its children; references to the original's parts point at their copies.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
        var copies = new Dictionary<Object, Object>();
        foreach (var part in original.Tree().ToList()) {
            // MemberwiseClone is shallow, so lists and arrays in fields stay shared with the
            // original and Object references inside them aren't remapped; Unity's Instantiate
            // copies serialized lists and remaps references within them.
            var copy = (GameObject)part.MemberwiseClone();
            copy.Components = part.Components.Select(c => (Component)(copies[c] = (Object)c.MemberwiseClone())).ToList();
            copies[part] = copy;
            Engine.Objects.Add(copy);
        }
        foreach (var copy in copies.Values) {
            foreach (var field in copy.GetType().GetFields(Members)) {
                if (field.GetValue(copy) is Object value && copies.TryGetValue(value, out var mapped)) {
                    field.SetValue(copy, mapped);
                }
            }
        }
        var root = (GameObject)copies[original];
        (root.name, root.activeSelf, root.transform.position, root.transform.rotation) = (root.name + "(Clone)", false, position, rotation);
        root.SetActive(true);
        return root;
    }

    internal static void Send(Object receiver, string message, object value = null) {
        var method = receiver.GetType().GetMethod(message, Members);
        method?.Invoke(receiver, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { value }, null);
    }
}

public class GameObject : Object {
    public string name;
    public int layer;
    public readonly Transform transform;
    internal List<Component> Components = new();

    public GameObject(string name = "GameObject") {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.Objects.Add(this);
    }

    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);
    internal List<MonoBehaviour> Behaviours => Components.OfType<MonoBehaviour>().ToList();

    public T AddComponent<T>() where T : Component, new() {
        var component = new T { gameObject = this };
        Components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy) {
            behaviour.Enable(true);
        }
        return component;
    }

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value) {
        bool was = activeInHierarchy;
        activeSelf = value;
        if (was != activeInHierarchy) {
            Activate(value);
        }
    }

    void Activate(bool value) {
        Behaviours.ForEach(behaviour => behaviour.Enable(value));
        transform.children.Where(c => c.gameObject.activeSelf).ToList().ForEach(c => c.gameObject.Activate(value));
    }

    internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

    internal override void Kill() {
        if (Engine.Objects.Remove(this)) {
            transform.children.ToList().ForEach(child => child.gameObject.Kill());
            Components.ToList().ForEach(component => component.Kill());
        }
    }
}

public class Component : Object {
    public GameObject gameObject;
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>(bool includeInactive = false) =>
        gameObject.Tree().Where(g => includeInactive || g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

    /// <summary>
    /// A method no behaviour defines is silently skipped; Unity's SendMessage by default logs an
    /// error when nothing receives it.
    /// </summary>
    public void SendMessage(string methodName, object value = null) => gameObject.Behaviours.ForEach(behaviour => Send(behaviour, methodName, value));

    internal override void Kill() => gameObject.Components.Remove(this);
}

public class MonoBehaviour : Component {
    static readonly HashSet<MonoBehaviour> _awoken = new(), _started = new();

    internal void Enable(bool value) {
        if (value && _awoken.Add(this)) {
            Send(this, "Awake");
        }
        Send(this, value ? "OnEnable" : "OnDisable");
    }

    internal void Receive(string message) {
        if (_started.Add(this)) {
            Send(this, "Start");
        }
        Send(this, message);
    }

    internal override void Kill() {
        if (_awoken.Contains(this)) {
            if (gameObject.activeInHierarchy) {
                Send(this, "OnDisable");
            }
            Send(this, "OnDestroy");
        }
        base.Kill();
    }
}

// Positions are the world's: a child does not follow its parent.
public class Transform : Component {
    public Vector3 position, localScale = Vector3.one;
    public Quaternion rotation = Quaternion.identity;
    public Transform parent { get; private set; }
    internal IEnumerable<Transform> children => Engine.Objects.Select(g => g.transform).Where(t => t.parent == this);

    public void SetParent(Transform newParent) => parent = newParent;

    public void Rotate(Vector3 axis, float angle) => rotation *= Quaternion.AngleAxis(angle, axis);
}

// The host's side: the scene and the frame loop.
public static class Engine {
    public static readonly List<GameObject> Objects = new();
    static float _fixedTime;

    public static void Frame(float deltaTime = 1 / 60f) {
        Time.unscaledDeltaTime = deltaTime;
        Time.deltaTime = deltaTime * Time.timeScale;
        for (_fixedTime += Time.deltaTime; _fixedTime >= Time.fixedDeltaTime; _fixedTime -= Time.fixedDeltaTime) {
            Send("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
        }
        Send("Update");
        Input.EndFrame();
        Object.Doomed.ToList().ForEach(obj => obj?.Kill());
        Object.Doomed.Clear();
    }

    static void Send(string message) => Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.Behaviours).ToList().ForEach(behaviour => behaviour.Receive(message));

    public static void Clear() => Objects.ToList().ForEach(gameObject => gameObject.Kill());
}
