// Stand-in for Unity's values, maths, time, input, animation, rendering and gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public record struct Vector2(float x, float y) {
    public static Vector2 one => new(1, 1);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
}

public record struct Vector3(float x, float y, float z) {
    public static Vector3 zero => default;
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public float magnitude => MathF.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public float this[int i] => i == 0 ? x : i == 1 ? y : z;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static implicit operator System.Numerics.Vector3(Vector3 v) => new(v.x, v.y, v.z);
    public static implicit operator Vector3(System.Numerics.Vector3 v) => new(v.X, v.Y, v.Z);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
}

public record struct Quaternion(System.Numerics.Quaternion value) {
    public static Quaternion identity => new(System.Numerics.Quaternion.Identity);

    public static Quaternion AngleAxis(float angle, Vector3 axis) => new(System.Numerics.Quaternion.CreateFromAxisAngle(axis.normalized, angle * MathF.PI / 180));

    // Turns about upwards (the world's up, as callers pass), then tilts.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
        var f = forward.normalized;
        return AngleAxis(MathF.Atan2(f.x, f.z) * 180 / MathF.PI, upwards) * AngleAxis(-MathF.Asin(f.y) * 180 / MathF.PI, new Vector3(1, 0, 0));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.value * b.value);
    public static Vector3 operator *(Quaternion rotation, Vector3 point) => System.Numerics.Vector3.Transform(point, rotation.value);
}

public record struct Color(float r, float g, float b, float a = 1) {
    public static Color grey => new(0.5f, 0.5f, 0.5f);
    public static Color red => new(1, 0, 0);
}

public record struct LayerMask(int value) {
    public static implicit operator int(LayerMask mask) => mask.value;
}

public static class Mathf {
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

public static class Random {
    static System.Random _random = new();
    public static float value => (float)_random.NextDouble();
    public static float Range(float min, float max) => min + value * (max - min);
    public static void InitState(int seed) => _random = new(seed);
}

public record struct Keyframe(float time, float value);

public class AnimationCurve(params Keyframe[] keys) {
    /// <summary>
    /// Interpolates linearly between neighbouring keys and holds end values outside them; Unity
    /// interpolates through the keys' tangents, which Keyframe(time, value) sets flat, so values
    /// between keys differ.
    /// </summary>
    public float Evaluate(float time) {
        var next = Array.FindIndex(keys, k => k.time >= time);
        if (next <= 0) {
            return keys[next == 0 ? 0 : keys.Length - 1].value;
        }
        Keyframe a = keys[next - 1], b = keys[next];
        return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
    }
}

public static class Time {
    public static float deltaTime, unscaledDeltaTime, timeScale = 1, fixedDeltaTime = 0.02f;
}

public enum KeyCode { Q, E, Escape }

public static class Input {
    public static Vector3 mousePosition;
    public static readonly Dictionary<string, float> Axes = new();
    // Keys and buttons the host presses for a frame, and buttons it holds.
    public static readonly HashSet<object> Pressed = new(), Held = new();

    public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    public static bool GetMouseButton(int button) => Held.Contains(button);
    public static bool GetMouseButtonDown(int button) => Pressed.Contains(button);
    /// <summary>
    /// An axis never set gives 0 here, where Unity throws for an axis it doesn't define.
    /// </summary>
    public static float GetAxisRaw(string axisName) => Axes.GetValueOrDefault(axisName);

    internal static void EndFrame() {
        Pressed.Clear();
        Axes.Clear();
    }
}

public class Animator : Component {
    public string State;

    /// <summary>
    /// Only records the name; unlike Unity, nothing plays and no check is made that the state
    /// exists.
    /// </summary>
    public void Play(string stateName) => State = stateName;
}

public class MaterialPropertyBlock {
    internal Dictionary<string, Color> Colors = new();

    public void SetColor(string name, Color value) => Colors[name] = value;
    public Color GetColor(string name) => Colors.GetValueOrDefault(name);
}

public class Renderer : Component {
    Dictionary<string, Color> _colors = new();

    public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.Colors = new(_colors);
    public void SetPropertyBlock(MaterialPropertyBlock properties) => _colors = new(properties.Colors);
}

public class SpriteRenderer : Renderer {
    public Color color;
}

public static class Gizmos {
    public static Color color;
    public static readonly List<(Color color, Vector3 center, float radius)> WireSpheres = new();

    public static void DrawWireSphere(Vector3 center, float radius) => WireSpheres.Add((color, center, radius));
}

public static class Application {
    public static bool isPlaying = true;
    /// <summary>
    /// Only sets isPlaying to false for the host's loop; Unity's Quit shuts a built player down.
    /// </summary>
    public static void Quit() => isPlaying = false;
}

public class SerializeField : Attribute { }
public class Space : Attribute { }
public class HideInInspector : Attribute { }
public class ExecuteInEditMode : Attribute { }
