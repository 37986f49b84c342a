/*
 * Places droplet prefabs. Select picks an index, a marker follows where the mouse ray hits Mask,
 * and a left click spawns the chosen prefab above that point with a random yaw. Right click or
 * Escape cancels, and -1 means nothing is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropperTool : MonoBehaviour {
    [SerializeField]
    private List<GameObject> Droplets;
    [SerializeField]
    private GameObject Target;
    [SerializeField]
    private float DropHeight = 1;
    [SerializeField]
    private LayerMask Mask;

    [SerializeField]
    private int SelectedDropletIndex = -1;

    void Awake() {
        Deselect();
    }

    void Update() {
        if (SelectedDropletIndex != -1) {
            HandleTarget();
        }
        if (Input.GetMouseButtonDown(1)) {
            Deselect();
        }
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Deselect();
        }
        // Target is active only when this frame's raycast hit something, so clicks over empty
        // space spawn nothing.
        if (SelectedDropletIndex != -1 && Target.activeSelf && Input.GetMouseButtonDown(0)) {
            Drop();
        }
    }

    void Drop() {
        // Spawned DropHeight above the point so it falls and splashes on landing.
        Instantiate(Droplets[SelectedDropletIndex], Target.transform.position + Vector3.up * DropHeight, Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up));
        Deselect();
    }

    void HandleTarget() {
        Target.SetActive(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 999, Mask));
        Target.transform.position = hit.point;
    }

    public void Select(int index) {
        SelectedDropletIndex = index;
    }

    public void Deselect() {
        SelectedDropletIndex = -1;
        Target.SetActive(false);
    }
}
