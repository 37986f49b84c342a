// Stand-in for Unity's physics: unturned boxes of size localScale; bodies fall and slide to rest.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class BoxCollider : Component { }

public enum ForceMode { Impulse }

public class Rigidbody : Component {
    public Vector3 velocity;

    /// <summary>
    /// Mode and mass are ignored: the force is added to velocity as it is, matching Unity's Impulse
    /// only at its default mass of 1.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
}

public record struct ContactPoint(Vector3 normal);

public record Collision(GameObject gameObject, params ContactPoint[] contacts) {
    public int contactCount => contacts.Length;
    public ContactPoint GetContact(int index) => contacts[index];
}

public record struct Ray(Vector3 origin, Vector3 direction);

public struct RaycastHit {
    public Transform transform;
    public Vector3 point;
}

public static class Physics {
    static HashSet<(GameObject, GameObject)> _touching = new();

    static List<Transform> Boxes(int layerMask) => Engine.Objects.Where(g => g.activeInHierarchy && (layerMask >> g.layer & 1) == 1 && g.GetComponent<BoxCollider>()).Select(g => g.transform).ToList();

    public static void Simulate(float step) {
        var boxes = Boxes(-1);
        var touching = new HashSet<(GameObject, GameObject)>();
        foreach (var a in boxes.Where(a => a.GetComponent<Rigidbody>())) {
            var body = a.GetComponent<Rigidbody>();
            body.velocity += new Vector3(0, -9.81f * step, 0);
            a.position += body.velocity * step;
            foreach (var b in boxes.Where(b => b != a)) {
                var (offset, axis, depth) = (a.position - b.position, 0, float.MaxValue);
                for (int i = 0; i < 3; i++) {
                    float overlap = (a.localScale[i] + b.localScale[i]) / 2 - Math.Abs(offset[i]);
                    if (overlap < depth) {
                        (axis, depth) = (i, overlap);
                    }
                }
                if (depth > 0) {
                    var normal = new Vector3(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0) * (offset[axis] < 0 ? -1 : 1);
                    a.position += normal * depth;
                    body.velocity -= normal * Math.Min(0, Vector3.Dot(body.velocity, normal));
                    body.velocity -= (body.velocity - normal * Vector3.Dot(body.velocity, normal)) * Math.Min(1, 6 * step);
                    var pair = boxes.IndexOf(a) < boxes.IndexOf(b) ? (a.gameObject, b.gameObject) : (b.gameObject, a.gameObject);
                    if (touching.Add(pair) && !_touching.Contains(pair)) {
                        a.SendMessage("OnCollisionEnter", new Collision(b.gameObject, new ContactPoint(normal)));
                        b.SendMessage("OnCollisionEnter", new Collision(a.gameObject, new ContactPoint(normal * -1)));
                    }
                }
            }
        }
        _touching = touching;
    }

    static IEnumerable<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
        var boxes = Boxes(layerMask);
        for (float travelled = 0; travelled <= maxDistance; travelled += Math.Max(radius / 2, 0.01f)) {
            var centre = origin + direction.normalized * travelled;
            foreach (var box in boxes) {
                Vector3 nearest = System.Numerics.Vector3.Clamp(centre, box.position - box.localScale / 2, box.position + box.localScale / 2);
                if (Vector3.Distance(nearest, centre) <= radius) {
                    yield return new RaycastHit { transform = box, point = nearest };
                }
            }
        }
    }

    public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
        return Cast(origin, radius, direction, maxDistance, layerMask).DistinctBy(hit => hit.transform).ToArray();
    }

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
        // The ray is sampled every 0.01, and the hit point is the first sample inside a box, not
        // the exact surface point Unity gives.
        return (hitInfo = Cast(ray.origin, 0, ray.direction, maxDistance, layerMask).FirstOrDefault()).transform;
    }
}

public class Camera : Component {
    public static Camera main => Engine.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);

    public Ray ScreenPointToRay(Vector3 position) {
        // Assumes an 800 × 600 screen and a 60° vertical view (300 / tan 30° ≈ 519.6); Unity uses
        // the camera's own size and fieldOfView.
        var direction = new Vector3(position.x - 400, position.y - 300, 300 / MathF.Tan(MathF.PI / 6));
        return new Ray(transform.position, transform.rotation * direction);
    }
}
